/*
 * Callback for one failed component, giving its writer id, component name and error; IVss raises
 * it as OnWriterComponentFailure.
 */
using System;

namespace WelmeVio.VSSInterop
{
    public delegate void WriterComponentFailureHandler
    (
        Guid writerId,
        string componentName,
        ComponentError componentError
    );
}
