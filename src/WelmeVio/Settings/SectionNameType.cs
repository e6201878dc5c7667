/*
 * Four section name kinds, None (0) first and so the default.
 */
namespace WelmeVio.Settings {
public enum SectionNameType { None, Static, Default, Normal }
}
