

/*
 * Describes items that carry persistence flags and can be rebuilt from JSON.
 */
namespace WelmeVio.Threading {
public interface IPersistableItem {
	bool DiscardOnProcessingFailure { get; }
	bool IsPersistable { get; set;}
	IPersistableItem FromJson(string json);
}
}
