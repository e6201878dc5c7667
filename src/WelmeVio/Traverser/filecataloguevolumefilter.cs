/*
 * Restricts a walk to one volume. A directory passes when its path's volume root equals the given
 * root, and a file must also pass the other FilterFile checks. Optimise resolves to True or False
 * once a path is non-empty.
 */
namespace WelmeVio.Traverser
{
    public class FileCatalogueVolumeFilter : Filter
    {
        Path volumeRoot;
        public FileCatalogueVolumeFilter(Path volumeRoot)
        {
            this.volumeRoot = volumeRoot;
        }

        protected override bool FilterDirectory(Path dirPath, Path.Component fileName)
        {
            // An empty path has no volume yet, so it passes.
            if (dirPath.IsEmpty)
                return true;
            return dirPath.VolumeRoot == volumeRoot;
        }

		public override bool FilterFile(Path dirPath, Path.Component fileName, FileInfo fileInfo)
		{
			return FilterDirectory(dirPath, fileName) && FilterFile(fileName) && FilterFile(fileInfo) && FilterFile(dirPath, fileName);
		}

		public override Filter Optimise(Path path)
		{
			if (!path.IsEmpty)
			{
				if (path.VolumeRoot == volumeRoot)
					return True;
				return False;
			}
			return this;
		}
	}
}
