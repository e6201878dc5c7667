/*
 * Stream-based interface for reading, writing and checking named objects within one container.
 */
namespace WelmeVio.Cloud;

using System.IO;

public interface ICloudFileContainer
{
    void GetObject(string objectName, Stream outputStream);
    void CreateObject(string objectName, Stream inputStream);
    bool ObjectExists(string objectName);
}
