/*
 * Three key generation states: none, a new key, or an existing key.
 */
namespace WelmeVio.Cloud;

public enum KeyGenerationState
{
    None,
    NewKey,
    ExistingKey
}
