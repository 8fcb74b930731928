/*
 * Answers regional mesh queries from two mesh tables read from an Access database in
 * GIS.ModulePath: names, bounds in system coordinates, neighbouring codes, and the meshes hit by a
 * point, a box or a shape. On the first successful call, LoadGrid fills two spatial trees, a name
 * table and a bounds table in static fields, and later calls reuse them. Each name, bounds or
 * search lookup calls it first. Finer cells are not stored. GetMeshBounds derives quarter cells
 * from 5- or 7-digit codes and tenth-by-tenth cells from 8-digit codes out of the stored parent
 * bounds, and the SearchMesh overloads build the same 8-digit codes.
 */
using System;
using System.Collections;
using System.Windows.Forms;


namespace AlnoRex.DataConvert.Grid {
  //=============================================================
  //
  //  日本国基準地域メッシュ行政界
  //
  //  ver 0.4
  //
  //=============================================================

  public class JpGrid {
    /// <summary>
    /// Both trees are assigned together, and only after both tables load without error. LoadGrid
    /// checks whether m_1stTree is non-null to tell that loading is done.
    /// </summary>
    private static GeoBDSearch m_1stTree = null;        //地域メッシュ４次
    private static GeoBDSearch m_2ndTree = null;        //地域メッシュ６次

    /// <summary>
    /// Shared by both levels and keyed by integer mesh ID. An ID that appears in both tables makes
    /// Hashtable.Add throw during loading.
    /// </summary>
    private static Hashtable m_nameHash = null;         //メッシュ名 ハッシュ
    /// <summary>
    /// Each value is a double[4] of min x, min y, max x, max y after conversion to system
    /// coordinates.
    /// </summary>
    private static Hashtable m_boundsHash = null;       //メッシュ範囲 ハッシュ

    //  メッシュ情報 初期化
    private static bool LoadGrid() {
      // A load that failed leaves m_1stTree null, so the next call tries again.
      if (m_1stTree != null)
        return true;

      bool bResult = false;

      string strMdbPath;
      strMdbPath = GIS.ModulePath + "\\LanvinexDB.mdb";

      AlnoRex.Database.DbInfo oDbInfo = new AlnoRex.Database.DbInfo(strMdbPath, null);

      // The connection is opened outside the try, so a failure to open reaches the caller instead
      // of showing a message.
      oDbInfo.DbCon.Open();
      
      //ACCESSから行政界情報取得
      //MJp1stMesh              >>    >>    >>    >>
      //属性  MeshID  MeshName  LBlat  LBlon  RTlat  RTlon

      string strQuery = "SELECT MeshID,MeshName,LBlat,LBlon,RTlat,RTlon FROM MJp1stMesh";

      System.Data.OleDb.OleDbCommand oCmd = new System.Data.OleDb.OleDbCommand(strQuery, oDbInfo.DbCon);

      GeoBDSearch oBdSearch1 = new GeoBDSearch(Double.MinValue, Double.MinValue,
                                              Double.MaxValue, Double.MaxValue);

      GeoBDSearch oBdSearch2 = new GeoBDSearch(Double.MinValue, Double.MinValue,
                                              Double.MaxValue, Double.MaxValue);

      Hashtable oNameHash = new Hashtable();
      Hashtable oBoundsHash = new Hashtable();

      // Each row's corner pairs are converted from GeoCoords.WorldJGD2000 to GIS.SystemCoord
      // before they are stored.
      AlnoRex.Coordinate.GeoTransrator oTrans =
                new Coordinate.GeoTransrator(AlnoRex.Coordinate.GeoCoords.WorldJGD2000, GIS.SystemCoord);

      try {
        System.Data.OleDb.OleDbDataReader oRead = oCmd.ExecuteReader();

        //page 1st
        while (oRead.HasRows && oRead.Read()) {
       
          int ID = System.Convert.ToInt32( oRead.GetValue(0).ToString() );
          string strName = (string) oRead.GetValue(1).ToString();

          double[] bounds = new double[4];

          // The columns are reordered so that longitude comes first. Index 0 and 2 take LBlon and
          // RTlon, and index 1 and 3 take LBlat and RTlat, giving min x, min y, max x, max y.
          bounds[0] = System.Convert.ToDouble( oRead.GetValue(3).ToString() );
          bounds[1] = System.Convert.ToDouble( oRead.GetValue(2).ToString() );
          bounds[2] = System.Convert.ToDouble( oRead.GetValue(5).ToString() );
          bounds[3] = System.Convert.ToDouble( oRead.GetValue(4).ToString() );

          oTrans.Convert(2, bounds);

          oBdSearch1.Insert(bounds, ID);

          oNameHash.Add( ID, strName);
          oBoundsHash.Add( ID, bounds);

          // The ID range is updated row by row, even on a load that later fails, and is never
          // reset.
          m_1stMeshMaxID = Math.Max(ID, m_1stMeshMaxID);
          m_1stMeshMinID = Math.Min(ID, m_1stMeshMinID);
        } //while

        oRead.Close();
        oRead.Dispose();

        //MJp2ndMesh              >>    >>    >>    >>
        //属性  MeshID  MeshName  LBlat  LBlon  RTlat  RTlon
        strQuery = "SELECT MeshID,MeshName,LBlat,LBlon,RTlat,RTlon FROM MJp2ndMesh";
        oCmd.CommandText = strQuery;

        //page 2nd
        oRead = oCmd.ExecuteReader();
        while (oRead.HasRows && oRead.Read()) {
          int ID = System.Convert.ToInt32(oRead.GetValue(0).ToString());
          string strName = (string)oRead.GetValue(1).ToString();

          double[] bounds = new double[4];

          bounds[0] = System.Convert.ToDouble(oRead.GetValue(3).ToString());
          bounds[1] = System.Convert.ToDouble(oRead.GetValue(2).ToString());
          bounds[2] = System.Convert.ToDouble(oRead.GetValue(5).ToString());
          bounds[3] = System.Convert.ToDouble(oRead.GetValue(4).ToString());

          oTrans.Convert(2, bounds);

          oBdSearch2.Insert(bounds, ID);

          oNameHash.Add(ID, strName);
          oBoundsHash.Add(ID, bounds);

          m_2ndMeshMaxID = Math.Max(ID, m_2ndMeshMaxID);
          m_2ndMeshMinID = Math.Min(ID, m_2ndMeshMinID);
        } //while

        oRead.Close();
        oRead.Dispose();

        // The statics are set only after both readers finish, so a failure midway leaves no
        // half-filled tables visible.
        m_1stTree = oBdSearch1;
        m_2ndTree = oBdSearch2;

        m_nameHash = oNameHash;
        m_boundsHash = oBoundsHash;

        bResult = true;
      } catch (Exception e) {
        // Any exception is shown in a message box and the method returns false; the callers here
        // ignore that value.
        MessageBox.Show( e.ToString());        
      }
      oCmd.Dispose();
      oDbInfo.DbCon.Dispose();

      return bResult;
    } //メッシュ情報 初期化 method


    //メッシュコードのMaxIDを取得します
    private static int m_1stMeshMinID = int.MaxValue;
    /// <summary>
    /// These start at the opposite extremes so that the first loaded ID sets both bounds. Before
    /// any load, the properties return int.MaxValue and int.MinValue.
    /// </summary>
    private static int m_1stMeshMaxID = int.MinValue;
    private static int m_2ndMeshMinID = int.MaxValue;
    private static int m_2ndMeshMaxID = int.MinValue;

    public static int Jp1stMeshMaxID{
      get {return m_1stMeshMaxID;}
    }
    public static int Jp1stMeshMinID{
      get {return m_1stMeshMinID;}
    }
    public static int Jp2ndMeshMaxID{
      get {return m_2ndMeshMaxID;}
    }
    public static int Jp2ndMeshMinID{
      get {return m_2ndMeshMinID;}
    }

    //メッシュコードから、メッシュ枠座標を取得します
    public static double[] GetMeshBounds(int meshID) {
     
      LoadGrid();

      string strID = meshID.ToString();

      // An 8-digit code is a parent code times 100 plus a column digit and a row digit. Column X
      // splits the parent's x range into tenths from the min side, and row Y counts from the max-y
      // edge, so row 0 is the top strip. With parent bounds 0,0,10,10 and digits 3 and 0, the
      // result is 3,9,4,10.
      if (strID.Length == 8) {
        if (m_boundsHash.Contains(meshID / 100)) {

          double[] b1 = (double[]) m_boundsHash[meshID / 100];

          int X = Convert.ToInt32(strID.Substring(6, 1));
          int Y = Convert.ToInt32(strID.Substring(7, 1));

          double[] dblBounds = new double[4];

          dblBounds[0] = b1[0] + X * (b1[2] - b1[0]) / 10;
          dblBounds[2] = b1[0] + (X + 1) * (b1[2] - b1[0]) / 10;
          dblBounds[1] = b1[1] + (10 - Y - 1) * (b1[3] - b1[1]) / 10;
          dblBounds[3] = b1[1] + (10 - Y) * (b1[3] - b1[1]) / 10;

          return dblBounds;
        } else 
          return null;


      } else if (strID.Length == 5 || strID.Length == 7) {

         //表示レベルに合わせてメッシュコードを分割
        meshID = Convert.ToInt32(strID.Substring(0, strID.Length - 1));

        if (m_boundsHash.Contains(meshID) == false)
          return null;

        double[] boundsParent =  (double[]) m_boundsHash[meshID];

        // Copying the parent bounds keeps the quarter edits below from changing the array stored
        // in m_boundsHash.
        double[] bounds = new double[4];

        bounds[0] = boundsParent[0];
        bounds[1] = boundsParent[1];
        bounds[2] = boundsParent[2];
        bounds[3] = boundsParent[3];

        double[] dblBounds = bounds;

        double lonCenter = 0.5 * (dblBounds[0] + dblBounds[2]);
        double latCenter = 0.5 * (dblBounds[1] + dblBounds[3]);

        // The last digit picks a quarter. 1 keeps x below the centre and y above it, 2 keeps x
        // above and y above, 3 keeps x below and y below, and 4 keeps x above and y below. Any
        // other digit returns null.
        char cTail = strID[strID.Length - 1];

        if (cTail == '1') { //左下の枠界を求める
          dblBounds[2] = lonCenter;
          dblBounds[1] = latCenter;
        } else if (cTail == '2') { //右下の枠界を求める
          dblBounds[0] = lonCenter;
          dblBounds[1] = latCenter;
        } else if (cTail == '3') { //右上の枠界を求める
          dblBounds[2] = lonCenter;
          dblBounds[3] = latCenter;
        } else if (cTail == '4') { //左上の枠界を求める
          dblBounds[0] = lonCenter;
          dblBounds[3] = latCenter;
        } else {
          dblBounds = null;
        }

        return dblBounds;

      } else if (m_boundsHash.Contains(meshID)) {
        return  (double[]) m_boundsHash[meshID];
      }
      return null;

    } //メッシュコードから、メッシュ枠座標を取得します method


    //メッシュコードから、名称を得ます
    public static string GetMeshName(int meshID) {

      LoadGrid();

      string strID = meshID.ToString();

      //表示レベルに合わせてメッシュコードを分割
      if (strID.Length == 5 || strID.Length == 7)
        meshID = Convert.ToInt32(strID.Substring(0, strID.Length - 1));

      if (m_nameHash.Contains(meshID))
        return (string) m_nameHash[meshID];

      return "";
    } //メッシュコードから、名称を得ます  method


    //メッシュの周辺メッシュコード9つを返却
    public static int[] GetAroundMeshes(int meshID) {

      // Index 4 is the given mesh. Row 0 comes from GetUpperMesh and row 2 from GetLowerMesh, and
      // the corner cells are taken from the left and right neighbours.
      int[] around = new int[9];

      //0 1 2
      //3 4 5
      //6 7 8

      around[4] = meshID;
      around[1] = JpGrid.GetUpperMesh(meshID);
      around[7] = JpGrid.GetLowerMesh(meshID);

      int left = JpGrid.GetLeftMesh(meshID);
      around[3] = left;
      around[0] = JpGrid.GetUpperMesh(left);
      around[6] = JpGrid.GetLowerMesh(left);

      int right = JpGrid.GetRightMesh(meshID);
      around[5] = right;
      around[2] = JpGrid.GetUpperMesh(right);
      around[8] = JpGrid.GetLowerMesh(right);

      return around;
    } //メッシュの周辺メッシュコード9つを返却 method


    //メッシュの左側メッシュコードを返却
    public static int GetLeftMesh(int meshID) {

      string strID = meshID.ToString();

      // Needs at least six digits. In a six-digit code the last digit runs 0 to 7, and stepping
      // left from 0 borrows from the hundreds digit, so 533940 becomes 533847.
      if (strID[5] == '0')
        meshID = meshID - 100 + 7;
      else
        meshID--;

      return meshID;
    }


    //メッシュの右側メッシュコードを返却
    public static int GetRightMesh(int meshID) {

      string strID = meshID.ToString();

      // Mirror of GetLeftMesh: stepping right from 7 carries into the hundreds digit, so 533947
      // becomes 534040.
      if (strID[5] == '7')
        meshID = meshID + 100 - 7;
      else
        meshID++;

      return meshID;
    }

    //メッシュの上位メッシュコードを返却
    public static int GetUpperMesh(int meshID) {

      string strID = meshID.ToString();

      // In a six-digit code the tens digit runs 0 to 7 and carries into the ten-thousands digit,
      // so 533975 becomes 543905.
      if (strID[4] == '7')
        meshID = meshID + 10000 - 70;
      else
        meshID += 10;
      
      return meshID;
    }
    //メッシュの下位メッシュコードを返却
    public static int GetLowerMesh(int meshID) {

      string strID = meshID.ToString();

      // Reverse of GetUpperMesh: 533905 becomes 523975.
      if (strID[4] == '0')
        meshID = meshID - 10000 + 70;
      else
        meshID -= 10;

      return meshID;
    }


    //範囲に該当するメッシュ名を返却
    //  level
    //       1   １次メッシュ
    //       2   ２次メッシュ
    //       0   指定していない場合は、２次 及び 1次メッシュ
    public static int SearchMesh(int level, ArrayList list) {

      LoadGrid();

      ArrayList all = new ArrayList();

      // The list passed in is appended to, not cleared, and the returned count includes what it
      // already held. The (int)(long) casts unbox each result as long before narrowing, because a
      // direct (int) cast of a boxed long throws.
      if (level == 1 || level == 0) {
        m_1stTree.Search(all);

        if (all.Count > 0) {
          for (int i = 0; i < all.Count; i++)
            list.Add((int)(long)all[i]);
        }
      }

      if (level == 2 || level == 0) {
        all.Clear();
        m_2ndTree.Search(all);

        if (all.Count > 0) {
          for (int i = 0; i < all.Count; i++)
            list.Add((int)(long)all[i]);
        }
      }

      return list.Count;
    } //範囲に該当するメッシュ名を返却 method


    //  範囲に該当するメッシュ名を返却
    //  level
    //        1   １次メッシュ
    //        2   ２次メッシュ
    //        3      ３次メッシュ
    //        0   ２次及び１次
    public static int SearchMesh(int level, double x, double y) {

      LoadGrid();

      ArrayList all = new ArrayList();
      // The point is widened by 0.1 on each side, in system coordinates, before searching. The
      // 3rd-level search takes the hit that contains the point; the others use only the first
      // hit, so their result depends on the tree's order when cells overlap.
      double[] bounds = new double[] { x - 0.1, y - 0.1, x + 0.1, y + 0.1 };

      // Level 0 takes this branch first and returns an 8-digit code whenever a second-level cell
      // is hit. The level 2 and level 1 branches therefore run for level 0 only when nothing was
      // found here.
      if (level == 3 || level == 0) {
        m_2ndTree.Search(bounds, all);

        //３次メッシュコードを求める
        if (all.Count > 0) {
          // The first hit is the fallback when no hit's bounds contain the point.
          int meshId = (int)(long)all[0];
          for (int i = 0; i < all.Count; i++) {
            double[] c = JpGrid.GetMeshBounds((int)(long)all[i]);
            if (c != null && c[0] <= x && x <= c[2] && c[1] <= y && y <= c[3]) {
              meshId = (int)(long)all[i];
              break;
            }
          }
          double[] b1 = JpGrid.GetMeshBounds(meshId);

          // The cell's corners, starting at its minimum corner and going round through the max-x
          // side, are paired with the square 0,0 to 10,10. Inv then turns the point into
          // coordinates within that square.
          TransCnv oTrans = new TransCnv(0, 0, 10, 10,
                                         b1[0], b1[1],
                                         b1[2], b1[1], 
                                         b1[2], b1[3],
                                         b1[0], b1[3]);

          oTrans.Inv(ref x, ref y);

          // Column X comes straight from x, while row Y counts down from the top (10 - y) to match
          // GetMeshBounds; both are clamped to 0..9. For x 3.4 and y 9.2, X is 3, Y is 0 and the
          // code is meshId * 100 + 30.
          int X = Math.Min(Math.Max((int) x, 0), 9);
          int Y = Math.Min(Math.Max((int) (10 - y), 0), 9);

          return meshId * 100 + X * 10 + Y;
        }
      }

      if (level == 2 || level == 0) {
        m_2ndTree.Search(bounds, all);

        if (all.Count > 0)
          return (int)(long)all[0];
      }

      if (level == 1 || level == 0) {
        all.Clear();
        m_1stTree.Search(bounds, all);

        if (all.Count > 0)
          return (int)(long)all[0];
      }

      return -1;
    } //範囲に該当するメッシュ名を返却 method


    //  範囲に該当するメッシュ名を返却
    //  level
    //        1   １次メッシュ
    //        2   ２次メッシュ
    //        3     ３次メッシュ指定していない場合は、２次 及び 1次メッシュ
    public static int SearchMesh(int level, double[] bounds, ArrayList list) {

      LoadGrid();

      ArrayList all = new ArrayList();

      if (level == 1 || level == 0) {
        m_1stTree.Search(bounds, all);

        if (all.Count > 0) {
          for (int i = 0; i < all.Count; i++)
            list.Add((int)(long)all[i]);
        }
      }

      // The second-level tree is searched once here, and its results serve both the level 2 and
      // the level 3 output below.
      if (level == 2 || level == 0 ||
          level == 3 || level == 0) {
        all.Clear();
        m_2ndTree.Search(bounds, all);

        if (all.Count > 0) {

          //ここから or 文!
          if (level == 2 || level == 0) {
            for (int i = 0; i < all.Count; i++)
              list.Add((int)(long)all[i]);
          }

          //3次メッシュ
          if (level == 3 || level == 0) {

            for (int i = 0; i < all.Count; i++) {
              int id = (int)(long)all[i];

              // Every suffix from 00 to 99 is tried, covering ten columns by ten rows, and only
              // cells whose bounds hit the box are kept. This relies on second-level IDs having
              // six digits, so that id * 100 has eight.
              for (int j = 0; j < 100; j++) {
                int tID = (id * 100) + j;
                double[] tBounds = JpGrid.GetMeshBounds(tID);

                if (LanvinexMath.HitTest(bounds, tBounds) == true)
                  list.Add(tID);
              }
            }
          } 
        }
      }
      return list.Count;

    } //範囲に該当するメッシュ名を返却 method


    //  ポリゴン、ポリラインに該当するメッシュ名を返却
    //  level
    //        1   １次メッシュ
    //        2   ２次メッシュ
    //        0   ２次及び１次
    public static int SearchMesh(int level, int pointCount, double[] points, ArrayList list) {

      LoadGrid();

      // Only the shape's bounding box is searched, so cells that touch the box but not the line or
      // polygon are included too.
      double[] bounds = LanvinexMath.GetBounds(pointCount, points);
      ArrayList all = new ArrayList();

      if (level == 1 || level == 0) {
        m_1stTree.Search(bounds, all);

        if (all.Count > 0) {
          for (int i = 0; i < all.Count; i++)
            list.Add((int)(long)all[i]);
        }
      }

      if (level == 2 || level == 0) {
        all.Clear();
        m_2ndTree.Search(bounds, all);

        if (all.Count > 0) {
          for (int i = 0; i < all.Count; i++)
            list.Add((int)(long)all[i]);
        }
      }

      return list.Count;
    }

  } //Grid class
}
