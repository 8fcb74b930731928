/*
 * Converts a DM 2500 data folder into shape objects by visiting the fixed subfolders GAIKU,
 * GYOUSEI, KIJUNTEN, MIZU and TATEMONO and skipping any that do not exist. For each one it reads
 * the ARC, PGN or PNT file and the ATR file through DM2500FileReader into hashtables keyed by
 * entity ID. Polygons are assembled from arcs by DmPgn.GetPoints. Each shape receives the
 * attributes of the ATR entity with the same ID when there is one. A missing ARC, PGN or PNT file
 * makes the helper return -1, while a missing ATR file only leaves shapes without attributes.
 */
using System;
using System.IO;
using System.Collections;
using AlnoRex.DataConvert.Shape;

namespace AlnoRex.DataConvert.DM
{
	/// <summary>
	/// DM2500MeshReader の概要の説明です。
	/// </summary>
	public class DM2500MeshReader
	{
		private string m_root="";
		protected bool m_ready = false;

		public DM2500MeshReader(string path)
		{
			// Subfolder and file names are appended after a backslash, so path should be the DM
			// root folder itself.
			m_root=path;
			m_ready = true;
		}

		public void Close()
		{
			// Only the ready flag is cleared, because the constructor opens no file.
			m_ready = false;
		}

		public int ConvertToShape(string outputPath)
		{
			string dir=m_root+"\\GAIKU";
			if(System.IO.Directory.Exists(dir))
			{
				string ARC=dir + "\\GAIKU.ARC";
				string ATR=dir + "\\GAIKU.ATR";
				string PGN=dir + "\\GAIKU.PGN";
				string shp=outputPath+"\\街区";
				this.ConvertToShpPolygon(ARC,ATR,PGN,shp);
			}

			dir=m_root+"\\GYOUSEI";
			if(System.IO.Directory.Exists(dir))
			{
				string ARC=dir + "\\GYOUSEI.ARC";
				// The city and chome layers share the one GYOUSEI.ARC arc file but each has its
				// own ATR and PGN pair.
				string ATR=dir + "\\SI_TYO.ATR";
				string PGN=dir + "\\SI_TYO.PGN";
				string shp=outputPath+"\\市町";
				this.ConvertToShpPolygon(ARC,ATR,PGN,shp);
				ATR=dir + "\\TYOME.ATR";
				PGN=dir + "\\TYOME.PGN";
				shp=outputPath+"\\丁目";
				this.ConvertToShpPolygon(ARC,ATR,PGN,shp);

			}

			dir=m_root+"\\KIJUNTEN";
			if(System.IO.Directory.Exists(dir))
			{
				string ATR=dir + "\\SANKAKU.ATR";
				string PNT=dir + "\\SANKAKU.PNT";
				string shp=outputPath+"\\三角点";
				this.ConvertToShpPoint(ATR,PNT,shp);
			}

			dir=m_root+"\\MIZU";
			if(System.IO.Directory.Exists(dir))
			{
				string ARC=dir + "\\MIZU.ARC";
				string ATR=dir + "\\MIZU.ATR";
				string PGN=dir + "\\MIZU.PGN";
				string shp=outputPath+"\\水部";
				this.ConvertToShpPolygon(ARC,ATR,PGN,shp);
			}

			dir=m_root+"\\TATEMONO";
			if(System.IO.Directory.Exists(dir))
			{
				string ARC=dir + "\\TATEMONO.ARC";
				string ATR=dir + "\\TATEMONO.ATR";
				string PGN=dir + "\\TATEMONO.PGN";
				string shp=outputPath+"\\建物";
				this.ConvertToShpPolygon(ARC,ATR,PGN,shp);
			}
			return -1;
		}

		private int ConvertToShpPolygon(string arcFile,string atrFile,string pgnFile,string shpFile)
		{
			if(!System.IO.File.Exists(arcFile))
				return -1;
			if(!System.IO.File.Exists(pgnFile))
				return -1;
			// Each file is read completely into a hashtable, and its reader is closed before the
			// next reader is created.
			DM2500FileReader dmReader=new DM2500FileReader(arcFile);

			Hashtable arcs=dmReader.GetEntityHash();
			dmReader.Close();

			dmReader=new DM2500FileReader(pgnFile);
			Hashtable pgns=dmReader.GetEntityHash();
			dmReader.Close();
			// atrs stays null when the ATR file is missing, and both checks below guard against
			// that.
			Hashtable atrs=null;
			if(System.IO.File.Exists(atrFile))
			{
				dmReader=new DM2500FileReader(atrFile);
				atrs=dmReader.GetEntityHash();
				dmReader.Close();
			}

			IDictionaryEnumerator enumerator=pgns.GetEnumerator();
			while(enumerator.MoveNext())
			{
				DmPgn pgn=(DmPgn)enumerator.Value;

				ShpPolygon polygon=new ShpPolygon();
				// pts holds two values per point, so the count passed is Length/2; for example, 10
				// values give 5 points.
				double[] pts = pgn.GetPoints(arcs);
				polygon.AddPoints(pts.Length/2,pts);
				if(atrs!=null && atrs.Contains(pgn.ID))
					polygon.Attrs.AddRange(((DmAtr)atrs[pgn.ID]).Attrs);
			}
			return 0;
		}

		private int ConvertToShpPoint(string atrFile,string pntFile,string shpFile)
		{
			if(!System.IO.File.Exists(pntFile))return -1;
			DM2500FileReader dmReader=new DM2500FileReader(pntFile);
			Hashtable pnts=dmReader.GetEntityHash();
			dmReader.Close();
			Hashtable atrs=null;
			if(System.IO.File.Exists(atrFile))
			{
				dmReader=new DM2500FileReader(atrFile);
				atrs=dmReader.GetEntityHash();
				dmReader.Close();
			}

			IDictionaryEnumerator enumerator=pnts.GetEnumerator();
			while(enumerator.MoveNext())
			{
				DmPnt pnt=(DmPnt)enumerator.Value;

				ShpPoint point=new ShpPoint();
				point.X=pnt.X;
				point.Y=pnt.Y;
				if(atrs!=null && atrs.Contains(pnt.ID))
					point.Attrs.AddRange(((DmAtr)atrs[pnt.ID]).Attrs);
			}
			return 0;
		}

	}
}
