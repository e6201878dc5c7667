/*
 * Adds a scope name and description to SecurityDefinition; both are independent string properties
 * that start as null and accept any value, including null or empty.
 */
namespace WelmeVio.HyperVDocumentor.Business
{
    public class ScopeDefinition : SecurityDefinition
    {
        #region Variables
        private string _scopeName;
        private string _scopeDescription;
        #endregion


        #region Properties
        public string ScopeName
        {
            get
            {
                return _scopeName;
            }
            set
            {
                _scopeName = value;
            }
        }

        public string ScopeDescription
        {
            get
            {
                return _scopeDescription;
            }
            set
            {
                _scopeDescription = value;
            }
        }
    #endregion
    
    }
}
