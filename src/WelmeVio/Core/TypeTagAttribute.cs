namespace WelmeVio.Core
{
    /// <summary>
    /// The TypeTagAttribute class is an Assembly/Class/Enum/Struct-level
    /// attribute that is used to tag a type. Clients can query the tagged
    /// type for its tag.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Assembly | // apply to assemblies
                System.AttributeTargets.Class |    // apply to classes
                System.AttributeTargets.Struct |   // apply to structs
                System.AttributeTargets.Enum,      // apply to enums
     AllowMultiple = true                          // multiuse attribute
     )
    ]
    public class TypeTagAttribute : System.Attribute
    {
        public TypeTagAttribute(System.Type type, string tag)
        {
            Type = type;
            Tag = tag;
        }
        /// <summary>
        /// The Type for which the Tag applies
        /// </summary>
        public System.Type Type { get; private set; }
        /// <summary>
        /// The Tag for the Type
        /// </summary>
        public string Tag { get; private set; }
    }
}
