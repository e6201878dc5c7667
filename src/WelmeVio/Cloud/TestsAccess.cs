using System.Runtime.CompilerServices;

// The S3 provider and container are internal (programs reach them through CloudFileProviderFactory);
// the tests create them directly.
[assembly: InternalsVisibleTo("WelmeVio.Tests")]
// CloudTest (044) walks the cloud directory records (016) of a backup.
[assembly: InternalsVisibleTo("CloudTest")]
