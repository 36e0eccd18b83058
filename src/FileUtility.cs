/*
 * Saves and loads objects as BinaryFormatter byte files under Unity's persistentDataPath.
 * StoragePath resolves that path once under a lock, and every method joins it to the file name
 * with a forward slash. SaveFile serializes into memory and writes the bytes in one call,
 * replacing any existing file. ReadFile reverses this and casts the result to T, giving null if
 * the stored object is of another type.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class FileUtility
{
	#region public methods	
    private static string _storagePath;
    private static object _syncRoot = new object();
	public static string StoragePath
	{
        get
        {
            // Double-checked lock: the outer check skips locking once the path is known, and the
            // inner check stops two threads from both resolving it.
            if( _storagePath == null ) {
                lock(_syncRoot) {
                    if(_storagePath == null) {
	                    _storagePath = GetLocalStoragePath();
                    }
                }
            }
    		return _storagePath;
        }
	}
	
	public static T ReadFile<T>( string fileName ) where T:class
	{
		T readData = null;

		string fileLocation = string.Format("{0}/{1}", StoragePath, fileName);
		if( File.Exists(fileLocation)) {
			BinaryFormatter formatter = new BinaryFormatter();
			MemoryStream memoryStream = new MemoryStream();
			byte[] fileData = null;

			fileData = File.ReadAllBytes(fileLocation);
			memoryStream.Write(fileData, 0, fileData.Length);
			memoryStream.Seek(0, SeekOrigin.Begin);

			readData = formatter.Deserialize(memoryStream) as T;
		}
		else
		{
			// A file missing locally falls through to ReadFromCloud, which returns null.
			readData = ReadFromCloud<T>(fileName);
		}
	
		return readData;
	}
	
	private static T ReadFromCloud<T>( string fileName ) where T:class
	{
		T readData = null;
		
		return readData;
	}

	//================================================================
	// Save the file
	//================================================================
	public static void SaveFile(string fileName, object data)
	{
		BinaryFormatter formatter = new BinaryFormatter();
		MemoryStream memoryStream = new MemoryStream();
		formatter.Serialize(memoryStream, data);
		byte[] outStream = memoryStream.ToArray();
		File.WriteAllBytes(string.Format("{0}/{1}", StoragePath, fileName), outStream);
	}
	#endregion public methods

	#region private methods

	#region "file verification"
	public static bool FileExists(string filename)
	{
		bool bExists = false;
		bExists = File.Exists(StoragePath + "/" + filename);
		return bExists;
	}
	#endregion
	
	private static string GetLocalStoragePath()
	{
		return Application.persistentDataPath;
	}
	#endregion private methods
}
