using System;
using System.Drawing;
using WelmeVio.BA.Images;
using WelmeVio.Globalization;
using static WelmeVio.Replicator.TreeReplicator;

namespace WelmeVio.BA.Restore.Reporting
{
    /// <summary>
    /// The outcome of one report entry or of a whole section: a result image type that only gets
    /// worse as outcomes are added together.
    /// </summary>
    [Serializable]
    public class Result
    {
        // A new result is a pass (a check that finds nothing wrong returns it as it is).
        ResultImagesType resultType = ResultImagesType.Check;

        public Result()
        {
        }
        public Result(ResultImagesType resultType)
        {
            this.resultType = resultType;
        }
        /// <summary>
        /// A result with how much it weighs among the others reported.
        /// </summary>
        public Result(ResultImagesType resultType, Priority priority) : this(resultType)
        {
            Priority = priority;
        }

        public Priority Priority { get; }

        public Result(TaskOutcome outcome)
        {
            switch (outcome)
            {
                case TaskOutcome.Succeeded:
                    resultType = ResultImagesType.Success;
                    break;
                case TaskOutcome.MinorWarnings:
                    resultType = ResultImagesType.MinorWarning;
                    break;
                case TaskOutcome.MajorWarnings:
                    resultType = ResultImagesType.MajorWarning;
                    break;
                case TaskOutcome.Failed:
                    resultType = ResultImagesType.Failure;
                    break;
                case TaskOutcome.Cancelled:
                    resultType = ResultImagesType.Aborted;
                    break;
            }
        }

        public ResultImagesType ResultType
        {
            get { return resultType; }
            set { resultType = value; }
        }

        /// <summary>
        /// The worse of the two results (the later image type); a missing side gives the other.
        /// </summary>
        public static Result operator +(Result a, Result b)
        {
            if (a == null) return b;
            if (b == null) return a;
            return new Result(b.resultType > a.resultType ? b.resultType : a.resultType);
        }

        public Image GetImage()
        {
            return ResultImages.GetImage(resultType);
        }

        public override string ToString()
        {
            return LocalizedEnums.ToString(resultType);
        }
    }
}
