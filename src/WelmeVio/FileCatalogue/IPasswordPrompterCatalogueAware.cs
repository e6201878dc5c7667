/*
 * Password prompter contract that adds a settable FileCatalogue to the destination-aware one.
 */
namespace WelmeVio.FileCatalogue {
    public interface IPasswordPrompterCatalogueAware : IPasswordPrompterDestinationAware {
        FileCatalogue Catalogue { get; set; }
    }
}
