/*
 * A component that also reports whether its backup succeeded.
 */
namespace WelmeVio.VSSInterop {
	public interface IBackedUpComponent : IComponent {
		bool BackupSuccessful { get; }
	}
}
