/*
 * An application exception that carries an unsigned result code, set once by the constructor and
 * read back through Code.
 */
using System;
using WelmeVio;

namespace WelmeVio {
    [Serializable]
    public class ISCSIException : System.ApplicationException {
        private UInt32 code;

        public ISCSIException(string message, uint result) : base(message) {
            code = result;
        }

        public UInt32 Code {
            get {
                return code;
            }
        }
    }
}
