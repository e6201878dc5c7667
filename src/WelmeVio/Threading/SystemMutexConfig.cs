/*
 * Holds the name strings for two system mutexes as shared static fields.
 */
using System;

namespace WelmeVio.Threading
{
    public class SystemMutexConfig
    {
        public static readonly String BackupRecoveryPasswordChangeMutex = "BackupRecoveryPasswordChangeMutex";
        public static readonly string RecoveryMutex = "RecoveryMutex";
    }
}
