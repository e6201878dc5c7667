/*
 * Represents a directory entry in a catalogue; both constructors hand every argument to BaseRecord
 * and add no state or behaviour of their own.
 */
using System;

namespace WelmeVio.FileCatalogue
{
    public class DirectoryRecord : BaseRecord
    {
        public DirectoryRecord(FileCatalogue.MediumType medium)
            : base(medium)
        {
            // nop
        }

        public DirectoryRecord(string name1, DateTime creationtime, DateTime lastmodified, 
            FileCatalogue.MediumType medium)
            : base(name1, creationtime, lastmodified, medium)
        {
            // nop
        }
    }
}
