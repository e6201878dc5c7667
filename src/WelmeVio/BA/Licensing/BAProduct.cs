/*
 * A serializable product type that adds nothing to Product beyond an obsolete-marked settings
 * field. One constructor copies an existing product and the other deserializes, both passing
 * straight to the base.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Licensing;
using WelmeVio.Settings;

namespace WelmeVio.BA.Licensing
{
    [Serializable]
    [ClassSetting(ClassSectionType.License)]
    public class BAProduct : Product
    {
        [ObsoleteSetting]
        private BAProductType baProductType =
#pragma warning disable 612, 618
            default( BAProductType );
#pragma warning restore 612, 618

        public BAProduct( Product product ) : base( product )
        {
        }

        public BAProduct( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
        }
    }
}
