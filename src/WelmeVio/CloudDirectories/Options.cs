/*
 * Groups the run context with the internal and general option sets built from it, exposing them as
 * concrete types and through ICloudDirectoriesOptions. The interface members return the same
 * instances as the public properties.
 */
namespace WelmeVio.CloudDirectories
{
    public class Options : ICloudDirectoriesOptions
    {
        public OptionsContext Context{ get; }
        public GeneralOptions GeneralOptions
        {
            get;
        }
        public InternalOptions InternalOptions
        {
            get;
        }

        OptionsContext ICloudDirectoriesOptions.Context
        {
            get { return Context; }
        }

        IGeneralOptions ICloudDirectoriesOptions.GeneralOptions
        { 
            get { return this.GeneralOptions; }
        }
        IInternalOptions ICloudDirectoriesOptions.InternalOptions
        { 
            get{ return this.InternalOptions; }
        }

        public Options(
                OptionsContext context,
                bool    reduceThreadingForSlowerComputers,
                bool    reduceThreadingForSlowerDestinations)
        {
            this.Context            = context;
            // Internal options take both reduce flags; general options depend only on the context.
            this.InternalOptions    = new InternalOptions(context, reduceThreadingForSlowerComputers, reduceThreadingForSlowerDestinations);
            this.GeneralOptions     = new GeneralOptions(context);
        }
    }
}
