/*
 * Treats an Azure RequestFailedException as not-found when its status is 404 or its message
 * contains "(404)"; a null exception gives false.
 */
using Azure;

namespace WelmeVio.Cloud;

public static class AzureExtensions
{
    public static bool IsNotFound(this RequestFailedException? e)
    {
        if (e == null)
        {
            return false;
        }

        return e.Status == 404 || e.Message.Contains("(404)");
    }
}
