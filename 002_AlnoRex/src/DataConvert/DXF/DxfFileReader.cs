/*
 * Parses a DXF text file in a single pass inside the constructor, reading group-code/value records
 * with DxfRecord. After each SECTION record, the next record names the section and selects a
 * reader for HEADER, TABLES, BLOCKS or ENTITIES, while any other section is skipped to its end.
 * All section readers share one StreamReader and consume it up to their end marker, so the main
 * loop resumes at the next section. Results collect in the header, layer, font, block and entity
 * lists, and Entities and Header expose them.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;

namespace AlnoRex.DataConvert.DXF
{
	/// <summary>
	/// DXFファイル読込クラスです。
	/// </summary>
	public class DxfFileReader
	{
		public ArrayList Entities
		{
			get{return m_entities;}
		}

		private DxfHeader m_header = new DxfHeader();
		private ArrayList m_layers = new ArrayList();
		private ArrayList m_fonts = new ArrayList();
		private ArrayList m_blocks = new ArrayList();
		private ArrayList m_entities = new ArrayList();

		private StreamReader m_reader = null;
		private bool m_ready = false;

		public DxfFileReader(string filename)
		{
			StreamReader sr=null;
			try
			{
				sr=new StreamReader(filename, GIS.Localizer.CurrentEncoding);
				DxfRecord rec=new DxfRecord();
				DxfRecord rec_prev=new DxfRecord();
				while(rec.Read(sr) && !rec.IsEOF)
				{
					// rec_prev reads the record after SECTION, and that record's value identifies
					// which section follows.
					if(rec.IsSection && rec_prev.Read(sr) && !rec.IsEOF)
					{
						if(rec_prev.IsHeaderSection)
						{
							readHeaderSection(sr);
						}
						else if(rec_prev.IsTablesSection)
						{
							readTablesSection(sr);
							// If the tables contain no layer named "0", a DxfLayer built with its
							// defaults is appended.
							bool layer_zero=false;
							foreach(DxfLayer layer in m_layers)
							{
								if(layer.LayerName=="0")
								{
									layer_zero=true;
									break;
								}
							}
							if(!layer_zero)
							{
								DxfLayer new_layer=new DxfLayer();
								m_layers.Add(new_layer);
							}
						}
						else if(rec_prev.IsBlocksSection)
						{
							readBlocksSection(sr);
						}
						else if(rec_prev.IsEntitiesSection)
						{
							readEntitiesSection(sr);
						}
						else
						{
							readUnknownSection(sr);
						}
					}

				}
				sr.Close();
				m_ready = true;
			}
			catch(Exception ex)
			{
				// After an exception the ready flag stays false, and the lists keep whatever was
				// parsed before the failure.
				MessageBox.Show(ex.ToString());
				if(sr != null)sr.Close();
			}
		}

		private void updateProgress()
		{
		}

		private DxfPointF readPoint(StreamReader sr)
		{
			DxfRecord rec=new DxfRecord();
			// The record that ended the point is discarded here, so callers of this overload lose
			// it.
			return readPoint(sr, ref rec);
		}

		/// <summary>
		/// Same as readPoint(sr), and leaves the record that ended the point in rec.
		/// </summary>
		private DxfPointF readPoint(StreamReader sr, ref DxfRecord rec)
		{
			// Coordinates start at 0, so a 2D point with only codes 10 and 20 comes back with Z =
			// 0.
			DxfPointF p;
			p.X=0;
			p.Y=0;
			p.Z=0;
			// Records with codes 10, 20 and 30 are consumed until any other code appears, and that
			// record is left in rec for the caller.
			while(rec.Read(sr) && !rec.IsEOF)
			{
				// A value that fails to parse is ignored, and that coordinate keeps its earlier
				// value.
				try
				{
					if(rec.Code==10)p.X=Convert.ToDouble(rec.Value, System.Globalization.CultureInfo.InvariantCulture);
					else if(rec.Code==20)p.Y=Convert.ToDouble(rec.Value, System.Globalization.CultureInfo.InvariantCulture);
					else if(rec.Code==30)p.Z=Convert.ToDouble(rec.Value, System.Globalization.CultureInfo.InvariantCulture);
					else
					{
						break;
					}
				}
				catch
				{}
			}
			return p;
		}

		private bool readHeaderSection(StreamReader sr)
		{
			DxfRecord rec=new DxfRecord();
			// The section must open with a code-9 variable record; otherwise this returns false
			// after consuming that one record.
			if(!rec.Read(sr) || rec.IsEOF || rec.IsEndSection ||rec.Code!=9)
				return false;

			bool read=true;
			// read is false after readPoint, so the record it stopped on is examined without
			// another Read. For example, after "$EXTMIN" with 10/20/30, the following 9 "$EXTMAX"
			// record is matched directly instead of lost.
			while((!read || rec.Read(sr)) && !rec.IsEOF && !rec.IsEndSection)
			{
				read=true;
				switch(rec.Value)
				{
					case "$LIMMIN":
						m_header.LimitMin = readPoint(sr, ref rec);
						read=false;
						break;
					case "$LIMMAX":
						m_header.LimitMax = readPoint(sr, ref rec);
						read=false;
						break;
					case "$EXTMIN":
						m_header.ExtMin = readPoint(sr, ref rec);
						read=false;
						break;
					case "$EXTMAX":
						m_header.ExtMax = readPoint(sr, ref rec);
						read=false;
						break;
					case "$DIMSCALE":
						// Exactly one record after $DIMSCALE is consumed, and Scale is set only if
						// that record has code 40.
						DxfRecord rec2=new DxfRecord();
						if(rec2.Read(sr) && !rec2.IsEOF && rec2.Code==40)
						{
							m_header.Scale = rec2.DoubleValue;
						}
						break;
					default:
						break;
				}
			}
			return true;
		}

		private bool readTablesSection(StreamReader sr)
		{
			// A LAYER or STYLE record pushes the pending object of that kind and starts a new one.
			// Records in between are passed to whichever pending objects exist.
			DxfLayer newLayer=null;
			DxfFont newFont=null;

			DxfRecord rec=new DxfRecord();
			while(rec.Read(sr) && !rec.IsEOF && !rec.IsEndSection)
			{
				if(rec.IsLayer)
				{
					if(newLayer!=null)
						m_layers.Add(newLayer);
					newLayer = new DxfLayer();
				}
				else if(rec.IsStyle)
				{
					if(newFont!=null)
						m_fonts.Add(newFont);
					newFont = new DxfFont();
				}
				else if(rec.IsEndTable || rec.IsEndSection)
				{
					// ENDTAB flushes the pending layer and font so that the last entry of each
					// table is kept.
					if(newLayer!=null)
					{
						m_layers.Add(newLayer);
						newLayer = null;
					}
					if(newFont!=null)
					{
						m_fonts.Add(newFont);
						newFont = null;
					}
				}
				else
				{
					if(newLayer!=null)newLayer.Read(rec);
					if(newFont!=null)newFont.Read(rec);
				}

			}
			return true;
		}

		private bool readBlocksSection(StreamReader sr)
		{
			// Blocks follow the same pattern: a BLOCK record pushes the previous block, and ENDBLK
			// flushes the pending one.
			DxfBlock newBlock=null;
			DxfRecord rec=new DxfRecord();
			while(rec.Read(sr) && !rec.IsEOF && !rec.IsEndSection)
			{
				if(rec.IsBlock)
				{
					if(newBlock!=null)
						m_blocks.Add(newBlock);
					newBlock = new DxfBlock();
				}
				else if(rec.IsEndBlock || rec.IsEndSection)
				{
					if(newBlock!=null)
					{
						m_blocks.Add(newBlock);
						newBlock = null;
					}
				}
				else
				{
					if(newBlock!=null)newBlock.Read(rec);
				}

			}
			return true;
		}

		private bool readEntitiesSection(StreamReader sr)
		{
			// A LINE, POLYLINE or LWPOLYLINE record pushes the pending entity and starts a new
			// one. VERTEX and SEQEND records fall to the last branch, so vertices go to the
			// current polyline's Read.
			DxfEntity newEntity=null;
			DxfRecord rec=new DxfRecord();
			while(rec.Read(sr))
			{
				// EOF or ENDSEC flushes the pending entity before leaving, so the final entity is
				// kept.
				if(rec.IsEOF || rec.IsEndSection)
				{
					if(newEntity!=null)
					{
						m_entities.Add(newEntity);
					}
					break;
				}
				else if(rec.IsLine)
				{
					if(newEntity!=null)
						m_entities.Add(newEntity);
					newEntity = new DxfLine();
				}
				else if(rec.IsPolyline)
				{
					if(newEntity!=null)
						m_entities.Add(newEntity);
					newEntity = new DxfPolyline();
				}
				else if(rec.IsLwPolyline)
				{
					if(newEntity!=null)
						m_entities.Add(newEntity);
					newEntity = new DxfLwPolyline();
				}
				else if(rec.Code==0 && rec.Value!="VERTEX" && rec.Value!="SEQEND")
				{
					// Any other entity type ends the current one, and its records are skipped.
					if(newEntity!=null)
						m_entities.Add(newEntity);
					newEntity = null;
				}
				else
				{
					if(newEntity!=null)newEntity.Read(rec);
				}

			}
			return true;
		}


		private bool readUnknownSection(StreamReader sr)
		{
			DxfRecord rec=new DxfRecord();
			// Records are discarded until ENDSEC or until Read fails.
			while(rec.Read(sr) && !rec.IsEndSection)
			{

			}
			return true;
		}


		public DxfHeader Header
		{
			get
			{
				return m_header;
			}
		}

		public void Close()
		{
			if(m_reader!=null)
			{
				m_reader.Close();
				m_reader=null;
			}
			// Clearing the ready flag makes ReadEntity return null from then on.
			m_ready=false;
		}

		public DxfEntity ReadEntity()
		{
			if(!m_ready)return null;
			DxfEntity entity=null;
			return entity;
		}

		public static DxfEntity CreateDxfEntity(DxfEntityTypes entityType)
		{
			// Returns a new empty entity of the requested type; any type without a case returns
			// null.
			switch(entityType)
			{
				case DxfEntityTypes.Polyline:
				{
					DxfPolyline entity = new DxfPolyline();
					return entity;
				}
				case DxfEntityTypes.LwPolyline:
				{
					DxfLwPolyline entity = new DxfLwPolyline();
					return entity;
				}
				case DxfEntityTypes.Point:
				{
					DxfPoint entity = new DxfPoint();
					return entity;
				}
				case DxfEntityTypes.Text:
				{
					DxfText entity = new DxfText();
					return entity;
				}
				default:
				{
					break;
				}

			}
			return null;
		}
	}
}
