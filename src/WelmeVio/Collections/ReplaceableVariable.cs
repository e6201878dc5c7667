using System;

namespace WelmeVio.Collections
{
    /// <summary>
    /// A variable of the execution dictionary: its name (as it is written in texts to replace),
    /// what it stands for, and its current value.
    /// </summary>
    [Serializable]
    public class ReplaceableVariable
    {
        public readonly string Variable;
        public readonly string Description;
        public readonly string Value;

        public ReplaceableVariable(string variable, string description, string value)
        {
            Variable = variable;
            Description = description;
            Value = value;
        }

        public override string ToString()
        {
            return Variable + "=" + Value;
        }
    }
}
