/*
 * Picks the entity kind from the file extension, reads a DM2500FileHeader from the start of the
 * text file, and later reads that kind's records into a Hashtable keyed by ID. The constructor
 * reads the header, so Header is filled once construction succeeds. GetEntityHash relies on that
 * header's DataHead offset. After Close, GetEntityHash returns null.
 */
using System;
using System.IO;
using System.Collections;

namespace AlnoRex.DataConvert.DM {
  public class DM2500FileReader {
    protected DM2500EntityTypes m_entityType = DM2500EntityTypes.Unknown;
    protected DM2500FileHeader m_header = null;
    protected StreamReader m_reader = null;

    protected bool m_ready = false;

    public DM2500FileReader(string filename) {
      string ext = Path.GetExtension(filename).ToLower();
      // The extension is lower-cased, so ".ARC" also matches. Any other extension leaves the type
      // Unknown, which makes GetEntityHash return null.
      switch (ext) {
        case ".arc":
          m_entityType = DM2500EntityTypes.Arc;
          break;
        case ".pnt":
          m_entityType = DM2500EntityTypes.Pnt;
          break;
        case ".pgn":
          m_entityType = DM2500EntityTypes.Pgn;
          break;
        case ".atr":
          m_entityType = DM2500EntityTypes.Atr;
          break;
      }
      m_reader = new StreamReader(filename, GIS.Localizer.CurrentEncoding);
      m_header = new DM2500FileHeader();
      m_header.Read(m_reader);
      m_ready = true;
    }

    public DM2500FileHeader Header {
      get { return m_header; }
    }

    public void Close() {
      if (m_reader != null) {
        m_reader.Close();
        m_reader = null;
      }
      m_ready = false;
    }

    public Hashtable GetEntityHash() {
      if (m_ready && m_reader != null && m_header != null) {
        Hashtable h = new Hashtable();
        // Positions the underlying stream at the header's DataHead offset before the first record
        // is read.
        m_reader.BaseStream.Seek(m_header.DataHead, SeekOrigin.Begin);
        DmEntity ent = null;
        switch (m_entityType) {
          case DM2500EntityTypes.Arc:
            ent = new DmArc();
            break;
          case DM2500EntityTypes.Pnt:
            ent = new DmPnt();
            break;
          case DM2500EntityTypes.Pgn:
            ent = new DmPgn();
            break;
          case DM2500EntityTypes.Atr:
            ent = new DmAtr();
            break;
        }
        if (ent == null) return null;
        // Read returns 0 per record read; any other value ends the loop. A new ent instance is
        // made for each record, and a repeated ID makes Hashtable.Add throw.
        while (ent.Read(m_reader) == 0) {
          h.Add(ent.ID, ent);
          ent = (DmEntity)Activator.CreateInstance(ent.GetType());
        }
        return h;
      } else {
        return null;
      }
    }
  }
}
