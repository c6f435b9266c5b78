using System;
using System.IO;
using System.Text;
using System.Linq;

namespace DungeonMans {
	//use case: given a source folder, take all the files in the folder, combine them into a single source file, and then encode the result.
	// This allows dvDef files to be constructed from smaller ones
	public class dvDefCompiler {
		public string currentStringToEncode;
		//Output a .dmf file from the source folder
        public void CompileFolderIntoDMF(string folderPath)
        {
            // Take all files in the folder and combine them into a single source file

            var files = Directory.GetFiles(folderPath);
            // A lone .dmf means the sources were already merged and deleted, so the folder is left
            // alone.
            if(files.Length == 1 && files[0].EndsWith(".dmf"))
            {
                return; // we've already compiled this dir
            }
            // delete compiled .dmf files so we don't include them in the compilation
            foreach (string file in files)
            {
                // Old output is removed first so it does not get merged into the new file.
                if (file.EndsWith(".dmf"))
                {
                    File.Delete(file);
                }
            }
            // re-grab the files now that the compiled .dmf is deleted
            files = Directory.GetFiles(folderPath);

            // Iterate through the files, adding them to the big base string to encode
            foreach (string file in files)
            {
                AddFileToEncodedString(file);
                // Each source is deleted once read, so after a full run only the .dmf file
                // remains.
                File.Delete(file);
            }

            // write out our results
            WriteEncodedString(folderPath+"data.dmf");
        }

        public void AddFileToEncodedString(string strFilename)
        {
            StreamReader srTextReader = new StreamReader(strFilename);

            string strDefText = srTextReader.ReadToEnd();
            // Two newlines keep each file's text apart from the next one, in the order
            // Directory.GetFiles returns them.
            currentStringToEncode += strDefText+"\n\n";

            srTextReader.Close();
        }

        public void WriteEncodedString(string writeFilename)
        {
            // This throws only if nothing was added before the first write. After a write the text
            // is reset to empty, so a second write with no adds produces an empty file.
            if(currentStringToEncode == null)
            {
                throw new Exception("Trying to write " + writeFilename + " but currentStringToEncode == null ");
            }

            // encode our file
            string base64Encoded = Convert.ToBase64String(Encoding.ASCII.GetBytes(currentStringToEncode));

            // write file to disk
            StreamWriter srWriteFile = new StreamWriter(writeFilename, false, Encoding.ASCII);
            srWriteFile.Write(base64Encoded);
            srWriteFile.Close();

            // Reset so the next compile starts with fresh text.
            currentStringToEncode = "";
        }
        // load and decode a file into a string
        public string GetDecodedStringFromFile(string strFilename)
        {
            FileStream fsFile = new FileStream(strFilename, FileMode.Open);
            Byte[] arcBytes = new Byte[fsFile.Length];

            fsFile.Read(arcBytes, 0, (int)fsFile.Length);
            fsFile.Close();

            // Reverses WriteEncodedString by turning base64 back into ASCII bytes. Any non-ASCII
            // characters in the sources were already turned into '?' when encoded.
            arcBytes = Convert.FromBase64String(Encoding.ASCII.GetString(arcBytes));

            // return the string
            return Encoding.ASCII.GetString(arcBytes);
        }
        // use to convert XML def's to DMF
        public void ConvertFileToDMF(string strFilename)
        {
            using (var fileStream = new StreamReader(strFilename))
            {
                string text = fileStream.ReadToEnd();
                var encoded = Convert.ToBase64String(Encoding.ASCII.GetBytes(text));

                string outFilename = strFilename.Replace(".txt", ".dmf");
               

            }
        }

    }

}
