using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace WelmeVio.BA.WebAPI.Models.MOP
{
    public class EvaluateParameters
    {
        /// <summary>
        /// Carries the evaluation key sent to the evaluate call.
        /// </summary>
        public string EvaluationKey { get; set; }
    }
}
