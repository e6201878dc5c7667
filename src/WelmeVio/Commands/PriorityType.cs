/*
 * Command priority levels in ascending order: Low = 0, Medium = 1, High = 2.
 */
namespace WelmeVio.Commands
{
    public enum PriorityType
    {
        Low,
        Medium,
        High
    }

}
