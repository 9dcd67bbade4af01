/*
 * Static helpers for formatting times and numbers, searching a transform tree, saving and loading
 * one-line text files, and rounding values up. Text passes through the GameSecurity encoder before
 * it is written and through the decoder after it is read. PathForDocumentsFile picks the folder
 * for each file by platform.
 */
using UnityEngine;
using System;
using System.Text;
using System.IO;


public class Util
{
	public static string TimeToStringMS( long s ){
		if( s < 0 ){
			s = 0;
		}
		// Negative seconds show as 00:00, and minutes are not capped, so 3725 seconds gives 62:05.
		return string.Format("{0:D2}:{1:D2}",s/60,s%60);	
	}

	public static string TimeToStringHMS( long s ){
		if( s < 0 ){
			s = 0;
		}
		return string.Format("{0:D2}:{1:D2}:{2:D2}",s/3600,(s%3600)/60,(s%60));	
	}

	public static string IntToCommaString( long num ){
		bool isMinus = false;
		
		if( num < 0 ){
			isMinus = true;
			num = -num;
		}
		
		string str = string.Empty;
		// Takes off three-digit groups from the right, and inner groups keep their leading zeros,
		// so 1002003 becomes 1,002,003 and 0 stays 0.
		do{
			long token = num % 1000;
			num /= 1000;
			
			if( 0 < num ){
				str = string.Format(",{0:D3}",token) + str;
			}else{
				str = token.ToString() + str;
			}
		}while( 0 < num );

		if( isMinus ){
			str = "-" + str;
		}
		
		return str;
	}

	public static Transform FindDepthChild( Transform parent, string name ){
		for( int i=0; i<parent.childCount; i++){
			Transform child = parent.GetChild(i);
			if (child.name.Equals(name)){ return child; }
			// The search is depth-first, so each child's whole subtree is searched before its next
			// sibling.
			child = FindDepthChild(child, name);
			if( child != null ){ return child; }
		}
		return null;
	}

	public static void WriteEncryToFile( string str, string filename){
		string filePath = PathForDocumentsFile( filename );

		FileStream file = new FileStream( filePath, FileMode.Create, FileAccess.Write );
		StreamWriter writer = new StreamWriter( file );

		writer.WriteLine( str );
		
		writer.Close();
		file.Close();
	}

	public static void WriteStringToFile( string str, string filename){
		string encStr;
		GameSecurity.Encoder encoder = new GameSecurity.Encoder();
		encoder.Converter( str, out encStr );
		WriteEncryToFile( encStr, filename );
	}

	public static string ReadEncryFromFile( string filename){
		string filePath = PathForDocumentsFile(filename);
		
		if( File.Exists( filePath ) )
		{
			FileStream file = new FileStream( filePath, FileMode.Open, FileAccess.Read );
			StreamReader reader = new StreamReader(file);

			// Reads only the first line, which matches the single WriteLine in WriteEncryToFile.
			string str = reader.ReadLine();

			reader.Close();
			file.Close();
			
			return str;
		}
		return null;
	}

	public static string ReadStringFromFile( string filename){
		string encStr = ReadEncryFromFile( filename );
		if( encStr == null ){
			return null;
		}
		string decStr; bool isSafe;
		GameSecurity.Decoder decoder = new GameSecurity.Decoder();
		decoder.Converter( encStr, out decStr, out isSafe );
		return decStr;
	}

	public static string PathForDocumentsFile( string filename ){
		if (Application.platform == RuntimePlatform.IPhonePlayer){
			string path = Application.persistentDataPath;
			// Cuts the last segment off persistentDataPath to reach its parent folder.
			path = path.Substring(0, path.LastIndexOf('/'));
			return Path.Combine (Path.Combine(path, "Documents"), filename);
		}
		else if( Application.platform == RuntimePlatform.Android ){
			string path = Application.persistentDataPath;
			path = path.Substring(0, path.LastIndexOf('/'));
			return Path.Combine (path, filename);
			
		}
		else{
			string path = Application.dataPath;
			path = path.Substring(0, path.LastIndexOf('/'));
			return Path.Combine (path, filename);
		}
	}

	public static long UpInt( long origin, int headCount ){
		float headNum = (int)Mathf.Pow( 10, headCount );
		int plus = 0;

		// Each pass drops a digit and adds one so any remainder rounds up, and the loop below puts
		// the removed zeros back, so 12345 with two head digits becomes 13000.
		while( headNum < origin ){
			origin /= 10;
			origin += 1;
			plus++;
		}
		for( int i=0; i<plus; i++){
			origin *= 10;
		}
		return origin;
	}

}
