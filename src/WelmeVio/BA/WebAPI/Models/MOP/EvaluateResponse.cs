using WelmeVio.BA.Licensing.MOP.API;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelmeVio.BA.WebAPI.Models.MOP
{
    /// <summary>
    /// Response type for the evaluate call; it has no fields.
    /// </summary>
    public class EvaluateResponse
    {
    }
}
