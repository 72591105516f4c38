using System;
using System.IO;
using System.Xml.Serialization;

namespace PhotoPanorama
{
	/// <summary>
	/// アプリケーションの設定。XML ファイルに保存する
	/// </summary>
	public class ApplicationConfigration
	{
		// The defaults are the program's own: the initial grid counts of MainForm and the
		// designer's value of the preview size.
		public int VerticalCount = 24;
		public int HorizonalCount = 32;
		public bool ShowGrid = false;
		public decimal Size = 200;

		/// <summary>
		/// 設定ファイルを読み込む。読めない時は null を返す
		/// </summary>
		public static ApplicationConfigration LoadFromFile( string fileName )
		{
			try {
				using ( FileStream stream = new FileStream( fileName, FileMode.Open, FileAccess.Read ) ) {
					XmlSerializer serializer = new XmlSerializer( typeof(ApplicationConfigration) );
					return (ApplicationConfigration)serializer.Deserialize( stream );
				}
			} catch ( Exception ) {
				return null;
			}
		}

		public void SaveToFile( string fileName )
		{
			using ( FileStream stream = new FileStream( fileName, FileMode.Create ) ) {
				XmlSerializer serializer = new XmlSerializer( typeof(ApplicationConfigration) );
				serializer.Serialize( stream, this );
			}
		}
	}
}
