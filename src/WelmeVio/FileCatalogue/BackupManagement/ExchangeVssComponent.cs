/*
 * Serializable FileGroup subtype that adds no members of its own.
 */
using System;

namespace WelmeVio.FileCatalogue.BackupManagement
{
    [Serializable]
    public class ExchangeVssComponent : FileGroup
    {
    }
}
