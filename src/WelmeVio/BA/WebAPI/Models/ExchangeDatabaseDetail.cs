/*
 * Tree-node detail for a database. IsSelectable and Expandable are fixed at false and, though
 * getter-only, they still serialize.
 */
namespace WelmeVio.BA.WebAPI.Models
{
    public class ExchangeDatabaseDetail : TreeNodeDetail
    {
        public bool IsSelectable => false;
        public bool Expandable => false;
        public string DisplayName { get; set; }
        public string FullPath { get; set; }
        public string DatabaseOwner { get; set; }
        public string VssComponentLogicalPath { get; set; }
    }
}
