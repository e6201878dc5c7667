/*
 * Request body that names the company for a new client.
 */
namespace WelmeVio.BA.WebAPI.Models.MOP
{
    public class AddClientParameters
    {
        public string Company { get; set; }
    }
}
