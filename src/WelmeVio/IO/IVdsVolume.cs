/*
 * COM binding that fills a VDS_VOLUME_PROP with a volume's properties.
 */
using System;
using System.Runtime.InteropServices;

namespace WelmeVio.IO
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("88306BB2-E71F-478C-86A2-79DA200A0F11")]
    public interface IVdsVolume
    {
        void GetProperties(out VDS_VOLUME_PROP pVolumeProperties);
    }
}
