/*
 * Event data carrying one Type, fixed at construction through a readonly field.
 */
using System;

namespace WelmeVio.Globalization {
    public class ControlLocalizedEventArgs : EventArgs {
        public readonly Type Type;

        public ControlLocalizedEventArgs(Type type) {
            this.Type = type;
        }
    }
}
