using System;

namespace WelmeVio.IO
{
    /// <summary>
    /// A drive letter such as C; the letter is kept upper case. None stands for no letter.
    /// </summary>
    [Serializable]
    public class DriveLetter
    {
        private const char noLetter = '\0';
        private char letter;

        public static readonly DriveLetter None = new DriveLetter();

        private DriveLetter()
        {
            this.letter = noLetter;
        }

        /// <summary>
        /// Takes the letter in either case; anything other than A to Z is refused.
        /// </summary>
        public DriveLetter(char letter)
        {
            char upper = Char.ToUpperInvariant(letter);
            if (upper < 'A' || upper > 'Z')
            {
                throw new ArgumentException("Not a drive letter: " + letter, "letter");
            }
            this.letter = upper;
        }

        /// <summary>
        /// The upper case letter, e.g. 'C'.
        /// </summary>
        public char Letter
        {
            get { return letter; }
        }

        /// <summary>
        /// The letter with its colon, e.g. "C:"; empty for None.
        /// </summary>
        public string Drive
        {
            get { return letter == noLetter ? string.Empty : letter + ":"; }
        }

        /// <summary>
        /// The drive's root directory, e.g. "C:\"; empty for None.
        /// </summary>
        public string Path
        {
            get { return letter == noLetter ? string.Empty : letter + @":\"; }
        }

        /// <summary>
        /// True for A and B, the floppy drive letters.
        /// </summary>
        public bool IsAorB
        {
            get { return letter == 'A' || letter == 'B'; }
        }

        public override string ToString()
        {
            return Drive;
        }

        public static explicit operator DriveLetter(char letter) { return new DriveLetter(letter); }

        public static bool operator ==(DriveLetter x, DriveLetter y)
        {
            if (ReferenceEquals(x, null))
            {
                return ReferenceEquals(y, null);
            }
            return x.Equals(y);
        }

        public static bool operator !=(DriveLetter x, DriveLetter y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            DriveLetter other = obj as DriveLetter;
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            return letter == other.letter;
        }

        public override int GetHashCode()
        {
            return letter.GetHashCode();
        }
    }
}
