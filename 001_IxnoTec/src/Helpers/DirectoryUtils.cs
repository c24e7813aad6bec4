namespace IxnoTec.Helpers
{
    public static class DirectoryUtils
    {
        /// <summary>
        /// Copies the folder with its files and subfolders; existing files are overwritten.
        /// </summary>
        public static void Copy(string source, string destination)
        {
            Directory.CreateDirectory(destination);
            foreach (var file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), true);
            }
            foreach (var directory in Directory.GetDirectories(source))
            {
                Copy(directory, Path.Combine(destination, Path.GetFileName(directory)));
            }
        }
    }
}
