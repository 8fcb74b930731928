/*
 * Adds a survey submenu after the host's Tool menu once the license check passes, and runs
 * traverse survey tasks from it. One command reads traverse measurements (direction, slope angle,
 * slope distance) from an Excel workbook and turns them into a closed traverse in local metres. It
 * spreads the closing error along the legs and georeferences the result around a base point. It
 * then writes a point shapefile and a polygon shapefile, each with a legend file, and opens both
 * on the map. A second command reads that point layer and its "pgn" companion back and fills a
 * copy of a user-chosen Excel template with the values, coordinates and images. Both commands
 * remember their last folder under one shared config key, and the help command relies on the
 * plugin path that Initialize sets.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using AlnoRex;
using AlnoRex.Plugins;
using AlnoRex.StdCtrls;
using AlnoRex.Coordinate;
using AlnoRex.DataConvert.Shape;
using Microsoft.Office.Interop; 
using Microsoft.Office.Interop.Excel;
using System.IO;

namespace Surveying
{
  public class AppWorksMain : IAppPlugin
  {
    /// <summary>
    /// Subfolder under GIS.PluginPath where the help PDFs are looked up.
    /// </summary>
    private const string ctAppPluginFolder = "Surveying";
    /// <summary>
    /// AppConfig key holding the folder of the last workbook opened or saved; the open and save
    /// dialogs both read and update it.
    /// </summary>
    private const string ctLastServeyReportFolder = "SurveyingLastReportFolder";

    /// <summary>
    /// Stays empty until Initialize passes the license check.
    /// </summary>
    private static string m_appRootPath = "";

    /// <summary>
    /// When the license still fails after the dialog, the form is disposed and true is returned
    /// without adding any menu. False is returned only when there is no main form.
    /// </summary>
    public bool Initialize()
    {
      bool IsJp = GIS.Localizer.IsLangJp;
      LicenseForm lf = new LicenseForm(IsJp ? "測量支援プラグイン" : "Survey plugin",
        "SurveyPlugin");
      if (!lf.CheckLicense()) lf.ShowDialog();
      if (!lf.CheckLicense())
      {
        lf.Dispose(); lf = null;
        return true;
      }

      m_appRootPath = GIS.PluginPath + @"\" + ctAppPluginFolder;

      //ツールメニューのアイテムを追加する
      GrmMainForm form = GIS.AppMainForm;
      if (form == null) return false;
      
      // Defaults to the end of the menu bar, so the survey menu is appended when no Tool menu with
      // the expected caption exists.
      int menuPos = GIS.AppMainForm.MainMenu.Items.Count; ;
      for (int i = 0; i < GIS.AppMainForm.MainMenu.Items.Count; i++)
      {
        if (GIS.AppMainForm.MainMenu.Items[i].Text == (IsJp ? "ツール(&T)" : "Tool(&T)"))
        {
          // Inserts just to the right of the Tool menu.
          menuPos = i + 1;
          break;
        }
      }

      //アイテムリスト作成
      ToolStripMenuItem[] itemList = new ToolStripMenuItem[] 
      {
        new ToolStripMenuItem(
          IsJp ? "測量支援(&S)" : "Survey(&S)"),
      };
      itemList[0].DropDownItems.Add(new ToolStripMenuItem(
        IsJp ? "測量結果報告書を作成する(&R)" : "Create survey report(&R)",
        null,
        this.MenuToolCreateSurveyReport));
      itemList[0].DropDownItems.Add(new ToolStripMenuItem(
        IsJp ? "測量結果からポリゴンを作成する(&C)" : "Create polygon from survey report(&C)",
        null,
        this.MenuToolCreatePolygonFromSurveyReport));
      itemList[0].DropDownItems.Add(new ToolStripMenuItem(
        IsJp ? "測量支援機能のヘルプを表示する(&H)" : "Show help file(&H)",
        null,
        this.MenuToolShowHelp));

      //作成したアイテムをメニューに追加する
      form.MainMenu.Items.Insert(menuPos, itemList[0]);

      return true;
    }

    public void Dispose()
    {
    }

    public static string AppRootPath
    {
      get { return m_appRootPath; }
    }

    /// <summary>
    /// Traces the traverse in local metres, adjusts it so it closes, converts it to geographic
    /// coordinates and writes two shapefiles. The point layer written here is the input expected by
    /// MenuToolCreateSurveyReport.
    /// </summary>
    private void MenuToolCreatePolygonFromSurveyReport(object sender, EventArgs e)
    {
      bool IsJp = GIS.Localizer.IsLangJp;

      string initFolder = "";
      if (GIS.AppConfig.Contains(ctLastServeyReportFolder)) 
        initFolder = GIS.AppConfig[ctLastServeyReportFolder];
      // A remembered folder that no longer exists falls back to the dialog default.
      if (!System.IO.Directory.Exists(initFolder)) initFolder = "";

      OpenFileDialog ofd = new OpenFileDialog();
      ofd.InitialDirectory = initFolder;
      ofd.Filter = IsJp? "xlsファイル(*.xls,*.xlsx)|*.xls;*.xlsx"
        : "xls files(*.xls,*.xlsx)|*.xls;*.xlsx";
      if (ofd.ShowDialog() != DialogResult.OK) 
      { ofd.Dispose(); return; }    
      string xlsFile = ofd.FileName;
      ofd.Dispose();
      GIS.AppConfig.Update(ctLastServeyReportFolder, Path.GetDirectoryName(xlsFile));

      Hashtable prms = new Hashtable();
      List<SurveyPoint> sps = new List<SurveyPoint>();
      // Base-point parameters land in prms keyed by label text and measurements in sps; the keys
      // looked up below must match the workbook's labels for the current language.
      if (!LoadExcelFileByOleDB(xlsFile, prms, sps)) return;

      string msg;
      if (sps.Count < 2)
      {
        msg = IsJp? "計測点数が２点以上ありません。" : "Number of measured point is only one.";
        MessageBox.Show(msg);
        return;
      }

      // A missing key gives null, not "", so that case is not caught here and surfaces later in
      // the No comparison.
      string bpNo = (string)prms[IsJp? "位置決め測点番号" : "BasePointNo"];
      if (bpNo == "")
      {
        msg = IsJp ? "基点の測点番号の値が設定されていません。" : "Set the number of base point.";
        MessageBox.Show(msg);
        return;
      }

      char[] tps = new char[] { '\'', ' ', ','};
      double bplat = 0, bplon = 0;
      try
      {
        // double.Parse throws on null or non-numeric text; each catch turns that into a message
        // and aborts before any output is written.
        bplat = double.Parse((string)prms[IsJp ? "位置決め緯度" : "BasePointlatitude"]);
      }
      catch
      {
        msg = IsJp ? "基点の緯度の値が設定されていません。" : "Set the latitude of base point.";
        MessageBox.Show(msg);
        return;
      }

      try
      {
        bplon = double.Parse((string)prms[IsJp ? "位置決め経度" : "BasePointlongitude"]);
      }
      catch
      {
        msg = IsJp ? "基点の経度の値が設定されていません。" : "Set the longitude of base point.";
        MessageBox.Show(msg);
        return;
      }

      double decl = 0;
      try
      {
        decl = double.Parse((string)prms[IsJp ? "位置決め磁気偏角" : "BasePointmagnetic declination"]);
      }
      catch
      {
        msg = IsJp ? "磁気偏角の値が設定されていません。" : "Set the magnetic declination.";
        MessageBox.Show(msg);
        return;
      }

      Hashtable outp = new Hashtable();
      outp.Add("磁気偏角", decl.ToString() + ",度");

      // One declination applies to every leg.
      for (int i = 0; i < sps.Count; i++) sps[i].Declination = decl;

      double sumX = 0, sumY = 0;
      for (int i = 0; i < sps.Count; i++)
      {
        SurveyPoint sp = sps[i];
        // Reduces slope distance to horizontal distance, e.g. Distance 10 at Slope 60 gives DistV
        // 5.
        sp.DistV = sp.Distance * Math.Cos(LanvinexMath.ToRadian(sp.Slope));

        double wa = sp.Direction - sp.Declination;
        // Together these give wa = 90 - (Direction - Declination), turning a clockwise-from-north
        // bearing into a counter-clockwise-from-east angle. Direction 30 with Declination 7 gives
        // 67 degrees; Direction 0 with Declination 0 gives 90, so the leg points along +Y.
        wa = 360 - wa;
        wa = wa - 270;
        wa = LanvinexMath.ToRadian(wa);

        double dx = sp.DistV * Math.Cos(wa);
        double dy = sp.DistV * Math.Sin(wa);
        // Running sums, so each point holds the end of its own leg relative to the unstored start.
        sumX += dx; sumY += dy;
        sp.X = sumX;
        sp.Y = sumY;
      }

      // Prepends the start point at (0,0) with the current time, so sps now has one more entry
      // than there were legs.
      sps.Insert(0, new SurveyPoint());
      sps[0].Time = DateTime.Now;
      sps[0].Declination = sps[1].Declination;
      // Shifts each No one slot toward the start. Nos A,B,C become A,B,C,C on the four points, so
      // every number moves to its leg's starting point and the last point repeats the last number.
      // Direction, slope and distance stay on the leg-end points.
      for (int i = 1; i < sps.Count; i++)
      {
        sps[i - 1].No = sps[i].No;
      }

      // If no No equals bpNo, index 0 (the start) is used.
      int bpIdx = 0;
      for (int i = 0; i < sps.Count; i++)
      {
        if (sps[i].No == bpNo) { bpIdx = i; break; }
      }
      sumX = sps[bpIdx].X; sumY = sps[bpIdx].Y;
      // Translates the whole traverse so the base point sits at (0,0), the local origin used by
      // the conversion below.
      foreach (SurveyPoint sp in sps)
      {
        sp.X -= sumX;
        sp.Y -= sumY;
      }
 
      //結果値配列作成
      double[] coords = new double[sps.Count * 2];
      for (int i = 0; i < sps.Count; i++)
      {
        coords[i * 2 + 0] = sps[i].X;
        coords[i * 2 + 1] = sps[i].Y;
      }
      //見通し距離配列作成
      double[] dists = new double[coords.Length / 2];
      dists[0] = 0;
      double distSum = 0;
      for (int i = 1; i < coords.Length / 2; i++)
      {
        dists[i] = LanvinexMath.Distance(coords[i * 2 + 0], coords[i * 2 + 1],
          coords[i * 2 - 2], coords[i * 2 - 1]);
        distSum += dists[i];
      }
      // For a closed traverse the last point should coincide with the first, so their separation
      // is the misclosure.
      double error = LanvinexMath.Distance(coords[0], coords[1],
          coords[coords.Length - 2], coords[coords.Length - 1]);
      double dx_error = coords[coords.Length - 2] - coords[0];
      double dy_error = coords[coords.Length - 1] - coords[1];
      // E.g. a misclosure of 0.2 over a 100 m traverse gives 0.002.
      double closeRatio = error / distSum;
      outp.Add("閉合誤差", error.ToString()  + ",ｍ");
      outp.Add("閉合比", closeRatio.ToString() + ",");

      // Compass-rule style adjustment: the correction grows with cumulative leg length. With legs
      // 30, 40, 30 (distSum 100) and dx_error 0.5, the points move by 0, 0.15, 0.35 and 0.5, so
      // the last point lands on the first.
      sumX = 0; sumY = 0;
      for (int i = 0; i < coords.Length / 2; i++)
      {
        sumX += dx_error * dists[i] / distSum;
        sumY += dy_error * dists[i] / distSum;
        coords[i * 2 + 0] -= sumX;
        coords[i * 2 + 1] -= sumY;
      }

      // Forces exact closure, removing any floating-point residue from the proportional
      // correction.
      coords[coords.Length - 2] = coords[0];
      coords[coords.Length - 1] = coords[1];

      // Leg lengths and total length are recomputed on the adjusted ring; these are the values
      // reported and written below.
      dists[0] = 0;
      distSum = 0;
      for (int i = 1; i < coords.Length / 2; i++)
      {
        dists[i] = LanvinexMath.Distance(coords[i * 2 + 0], coords[i * 2 + 1],
          coords[i * 2 - 2], coords[i * 2 - 1]);
        distSum += dists[i];
      }

      double area = LanvinexMath.GetAreaS(coords.Length / 2, coords);

      outp.Add("総延長", distSum.ToString() + ",ｍ");
      outp.Add("面積", area.ToString() + ",㎡");

      GeoTransrator tr1 = new GeoTransrator(
        new GeoCoord(GeoCoordTypes.GPS_GEODETIC, Units.Degree), 
        new GeoCoord(GeoCoordTypes.GPS_DMS, Units.Degree));
      // For Japanese the base latitude and longitude are converted with tr1 from the GPS_GEODETIC
      // type to the GPS_DMS type, and dest below uses GPS_DMS in that case, so origin and output
      // share one coordinate type.
      if (IsJp) tr1.Convert(ref bplon, ref bplat);

      GeoCoord src = new GeoCoord(GeoCoordTypes.UNKNOWN_COORD, 0, Units.Meter);
      GeoCoord dest = new GeoCoord(IsJp ? GeoCoordTypes.GPS_DMS : GeoCoordTypes.GPS_GEODETIC, Units.Degree);
      // Local metres around the base point are converted in place. After this, coords are in dest,
      // which is also stored as the map coordinate of both layers. The local plane takes its
      // origin in seconds.
      GeoTransrator tr = new GeoTransrator(src, bplon * 3600, bplat * 3600, dest);
      // The conversion runs on the entire coords array in place, including the closing point.
      tr.AxisSwap = true;
      tr.Convert(coords.Length / 2, coords);

      for (int i = 0; i < coords.Length / 2; i++)
      {
        string lat = LanvinexMath.SecondToDMS(coords[i * 2 + 0]);
        string lon = LanvinexMath.SecondToDMS(coords[i * 2 + 1]);
        double len = dists[i];
      }

      //結果保存
      string outFolder = Path.GetDirectoryName(xlsFile) +
        @"\" + Path.GetFileNameWithoutExtension(xlsFile);
      if (!Directory.Exists(outFolder))
      {
        try
        {
          Directory.CreateDirectory(outFolder);
        }
        catch
        {
          msg = IsJp ? "出力フォルダを作成できませんでした。" : "Fail to create output folder.";
          MessageBox.Show(msg);
          return;
        }
      }

      //路線ポイントSHPの保存
      string outFile = outFolder + @"\" + Path.GetFileNameWithoutExtension(xlsFile) + ".shp";
      ShapeFileWriter sw = new ShapeFileWriter(outFile);
      // The field order matters: MenuToolCreateSurveyReport reads attributes 0 and 2 to 6 by
      // position and skips DispNo.
      sw.DbfHeader.Fields.Add(new DbfField("No", DbfFieldTypes.TEXT, 10, 0));
      sw.DbfHeader.Fields.Add(new DbfField("DispNo", DbfFieldTypes.TEXT, 10, 0));
      sw.DbfHeader.Fields.Add(new DbfField("DIRECTION", DbfFieldTypes.TEXT, 20, 0));
      sw.DbfHeader.Fields.Add(new DbfField("SLOPE", DbfFieldTypes.TEXT, 20, 0));
      sw.DbfHeader.Fields.Add(new DbfField("DISTANCE", DbfFieldTypes.TEXT, 20, 0));
      sw.DbfHeader.Fields.Add(new DbfField("DECLINATION", DbfFieldTypes.TEXT, 20, 0));
      sw.DbfHeader.Fields.Add(new DbfField("SYSTIME", DbfFieldTypes.TEXT, 20, 0));
      // Writes one point fewer than coords holds, leaving out the closing point that duplicates
      // the first.
      for (int i = 0; i < coords.Length / 2 - 1; i++)
      {
        ShpPoint sp = new ShpPoint();
        sp.X = coords[i * 2 + 0]; sp.Y = coords[i * 2 + 1];
        sp.Attrs.Add(sps[i].No);
        // With more than five points (coords.Length > 10) only every fifth point gets a label in
        // DispNo. With 12 points, indices 0, 5 and 10 are labelled and the rest get "".
        if (coords.Length <= 10 || (coords.Length > 10 && i % 5 == 0))
          sp.Attrs.Add(sps[i].No);
        else
          sp.Attrs.Add("");
        sp.Attrs.Add(sps[i].Direction.ToString());
        sp.Attrs.Add(sps[i].Slope.ToString());
        sp.Attrs.Add(sps[i].Distance.ToString());
        sp.Attrs.Add(sps[i].Declination.ToString());
        // The report command parses this text back with Convert.ToDateTime.
        sp.Attrs.Add(sps[i].Time.ToString("yyyy/MM/dd hh:mm:ss"));
        sw.WriteEntity(sp);
      }
      sw.Close();

      //可視化用の凡例ファイル
      GmiFile gf = new GmiFile(outFile);
      gf.MapCoord = dest;
      gf.MapName = Path.GetFileName(outFile);
      gf.Legend = new GeoLegend(GeoObjTypes.GeoPoint);
      gf.Legend.PointColor = System.Drawing.Color.Red;
      gf.Legend.PointSize = 5;

      GeoLegend tempLegend = new GeoLegend(GeoObjTypes.GeoText);
      tempLegend.Name = "DispNo";
      tempLegend.TextColor = System.Drawing.Color.Red;
      // The label layer draws the DispNo attribute in red, sized in metres.
      tempLegend.TextSize = 10; tempLegend.TextSizeUnit = "meter";
      tempLegend.TextStyle = "Edge";
      gf.AttrLegends.Clear();
      gf.AttrLegends.Add(tempLegend);

      gf.Save(outFile); gf.Close();

      int ret = GIS.Maps.OpenMapSource(outFile, new MapOpenOptions());
      // A negative return means the source could not be opened, and binding is skipped.
      if (ret >= 0) MapView.ActiveMapView.BindMapSource(ret);

      //多角形の保存
      outFile = outFolder + @"\" + Path.GetFileNameWithoutExtension(xlsFile) + "pgn.shp";
      sw = new ShapeFileWriter(outFile);
      sw.DbfHeader.Fields.Add(new DbfField("LENGTH", DbfFieldTypes.TEXT, 20, 0));
      sw.DbfHeader.Fields.Add(new DbfField("AREA", DbfFieldTypes.TEXT, 20, 0));
      sw.DbfHeader.Fields.Add(new DbfField("ERRORL", DbfFieldTypes.TEXT, 20, 0));

      // The ring is reversed when IsClockwise reports false, so it is written clockwise, the order
      // the shapefile format uses for outer rings.
      if (!LanvinexMath.IsClockwise(coords.Length / 2, coords))
        LanvinexMath.ReversePoints(coords.Length / 2, coords);

      ShpPolygon sp1 = new ShpPolygon();
      sp1.AddPoints(coords.Length / 2, coords);
      sp1.Attrs.Add(string.Format("{0:F2}", distSum));
      sp1.Attrs.Add(string.Format("{0:F2}", area));
      sp1.Attrs.Add(string.Format("{0:F2}", error));
      sw.WriteEntity(sp1);
      sw.Close();

      //可視化用の凡例ファイル
      gf = new GmiFile(outFile);
      gf.MapCoord = dest;
      gf.MapName = Path.GetFileName(outFile);
      gf.Legend = new GeoLegend(GeoObjTypes.GeoPolygon);
      gf.Legend.BrushStyle = "Solid";
      gf.Legend.BrushColor = System.Drawing.Color.Blue; gf.Legend.BrushAlpha = 0.5;
      gf.Legend.PenStyle = "Solid";
      gf.Legend.PenColor = System.Drawing.Color.Blue;

      tempLegend = new GeoLegend(GeoObjTypes.GeoText);
      tempLegend.Name = "AREA";
      tempLegend.TextColor = System.Drawing.Color.Blue;
      tempLegend.TextSize = 10; tempLegend.TextSizeUnit = "meter";
      tempLegend.TextStyle = "Edge";
      gf.AttrLegends.Clear();
      gf.AttrLegends.Add(tempLegend);

      gf.Save(outFile); gf.Close();

      ret = GIS.Maps.OpenMapSource(outFile, new MapOpenOptions());
      if (ret >= 0) MapView.ActiveMapView.BindMapSource(ret);
      if (ret >= 0) MapView.ActiveMapView.MoveMapSourceForward(ret, true);

      //画面を結果表示位置に移動
      double[] bnds = LanvinexMath.GetBounds(coords.Length / 2, coords);
      double tox = (bnds[0] + bnds[2]) / 2, toy = (bnds[1] + bnds[3]) / 2;
      tr = new GeoTransrator(dest, GIS.SystemCoord);
      tr.Convert(ref tox, ref toy);

      AlnoRex.MapView mv = AlnoRex.MapView.ActiveMapView;
      mv.ViewArea.X = tox;
      mv.ViewArea.Y = toy;
      mv.Redraw();

      GIS.AppMainForm.MapSourceView.UpdateContents();
    }

    /// <summary>
    /// Reads the two sheets through the workbook's OleDb connection, using the "$"-suffixed
    /// bracketed sheet names that Excel OleDb queries expect. The result is always true once it
    /// returns; an exception while opening or querying propagates to the caller.
    /// </summary>
    private bool LoadExcelFileByOleDB(string xlsFile, Hashtable prms, List<SurveyPoint> sps)
    {
      bool IsJp = GIS.Localizer.IsLangJp;

      AlnoRex.Database.DbInfo dbInfo = new AlnoRex.Database.DbInfo(xlsFile);
      string[] tbls = dbInfo.TableNames();

      System.Data.OleDb.OleDbConnection oleCon = null;
      System.Data.OleDb.OleDbCommand oleCmd = null;

      oleCon = dbInfo.DbCon;
      if (oleCon.State != System.Data.ConnectionState.Open) oleCon.Open();

      string sheetName = IsJp ? "[入力$]" : "[Input$]";
      string strSQL = "SELECT * FROM " + sheetName;
      oleCmd = new System.Data.OleDb.OleDbCommand(strSQL, oleCon);

      System.Data.OleDb.OleDbDataReader oleReader = oleCmd.ExecuteReader();
      // Parameter sheet: columns 0 and 1 are joined into the key and column 2 is the value. A
      // fully blank row ends the scan, a row with only one side filled is skipped, and a repeated
      // key overwrites the earlier value.
      while (oleReader.HasRows && oleReader.Read())
      {
        try
        {
          string cell = oleReader.GetValue(0).ToString().Trim();
          string pr = oleReader.GetValue(1).ToString().Trim();
          string val = oleReader.GetValue(2).ToString().Trim();

          string key = cell + pr;
          if (key == "" && val == "") break;
          if (key == "" || val == "") continue;

          if (prms.Contains(key)) prms[key] = val;
          else prms.Add(key, val);
        }
        catch { break; }
      }
      oleReader.Close();

      sheetName = IsJp ? "[測量結果$]" : "[Measure results$]";
      strSQL = "SELECT * FROM " + sheetName;
      oleCmd.CommandText = strSQL;      

      oleReader = oleCmd.ExecuteReader();
      // Measurement sheet: each row gives No, Direction, Slope and Distance from columns 0 to 3.
      // The first row that fails to convert, such as a blank or text row, ends the list.
      while (oleReader.HasRows && oleReader.Read())
      {
        try
        {
          SurveyPoint sp = new SurveyPoint();
          sp.No = oleReader.GetValue(0).ToString();
          string val = oleReader.GetValue(1).ToString();
          sp.Direction = Convert.ToDouble(val);
          val = oleReader.GetValue(2).ToString();
          sp.Slope = Convert.ToDouble(val);
          val = oleReader.GetValue(3).ToString();
          sp.Distance = Convert.ToDouble(val);
          sp.Time = DateTime.Now;
          sps.Add(sp);
        }
        catch { break; }
      }
      oleReader.Close();

      oleCmd.Dispose();
      oleCon.Close();

      return true;
    }

    /// <summary>
    /// Reads the first sheet by fixed cell addresses given as row then column. Latitude and
    /// longitude are combined into seconds, e.g. 35, 40, 30 gives 35*3600 + 40*60 + 30 = 128430.
    /// </summary>
    private bool LoadExcelFileByCOM(string xlsFile, Hashtable prms, List<SurveyPoint> sps)
    {
      ExcelFile xlsFile1 = new ExcelFile();
      xlsFile1.Open(xlsFile);
      string[] names = xlsFile1.GetWorkSheetNames();
      if ((names == null || names.Length == 0))
      {
        MessageBox.Show("このファイルにはシートがありません。");
        return false;
      }

      string sheetName = names[0];
      //位置決めパラメータ取得
      string val = xlsFile1.GetCellValue(sheetName, "4I");
      int bpNo = 0;
      try { bpNo = Convert.ToInt32(val); }
      catch
      {
        MessageBox.Show("基点の測点番号の値が設定されていません。");
        return false;
      }

      string strDeg = xlsFile1.GetCellValue(sheetName, "5I");
      string strMin = xlsFile1.GetCellValue(sheetName, "5K");
      string strSec = xlsFile1.GetCellValue(sheetName, "5M");
      double bplat = 0;
      try
      {
        bplat = Convert.ToDouble(strDeg) * 3600 + Convert.ToDouble(strMin) * 60 + Convert.ToDouble(strSec);
      }
      catch
      {
        MessageBox.Show("基点の緯度の値が設定されていません。");
        return false;
      }

      strDeg = xlsFile1.GetCellValue(sheetName, "6I");
      strMin = xlsFile1.GetCellValue(sheetName, "6K");
      strSec = xlsFile1.GetCellValue(sheetName, "6M");
      double bplon = 0;
      try
      {
        bplon = Convert.ToDouble(strDeg) * 3600 + Convert.ToDouble(strMin) * 60 + Convert.ToDouble(strSec);
      }
      catch
      {
        MessageBox.Show("基点の経度の値が設定されていません。");
        return false;
      }

      //測点、方位角、高低角、斜距離を取得､３行目からデータがある
      List<SurveyPoint> plist = new List<SurveyPoint>();
      // Measurement rows start at row 3 in columns B to E and are read until a conversion throws.
      int row = 3;
      while (true)
      {
        try
        {
          SurveyPoint sp = new SurveyPoint();

          val = xlsFile1.GetCellValue(names[0], row.ToString() + "B");
          sp.No = val;

          val = xlsFile1.GetCellValue(names[0], row.ToString() + "C");
          sp.Direction = Convert.ToDouble(val);

          val = xlsFile1.GetCellValue(names[0], row.ToString() + "D");
          sp.Slope = Convert.ToDouble(val);

          val = xlsFile1.GetCellValue(names[0], row.ToString() + "E");
          sp.Distance = Convert.ToDouble(val);

          plist.Add(sp);
        }
        catch
        {
          break;
        }
        row++;
      }

      xlsFile1.Dispose();

      return true;
    }

    /// <summary>
    /// X and Y hold local plane metres in the polygon command and map coordinates in the report
    /// command. DistV is the horizontal distance derived from Distance and Slope.
    /// </summary>
    private class SurveyPoint
    {
      public string No = "";
      public double X = 0;
      public double Y = 0;
      public double Direction = 0;
      public double Slope = 0;
      public double Distance = 0;
      public double DistV = 0;
      public double Declination = 0;
      public DateTime Time = DateTime.MinValue;
    }

    /// <summary>
    /// Needs the current map to be a point shapefile written by the polygon command, since
    /// attributes are read by position. The optional "lin" and "pgn" companion files supply length,
    /// area and error, and the output is a copy of a chosen Excel template.
    /// </summary>
    private void MenuToolCreateSurveyReport(object sender, EventArgs e)
    {
      bool IsJp = GIS.Localizer.IsLangJp;
      string msg;

      //アクティブなマップソースの取得
      MapSource srcMap = GIS.Maps.Current;
      if (srcMap == null || !(srcMap is ShpMapSource)) 
      {
        msg = IsJp ? "最初に、測量結果をインポートした地図を選択してください。" : "Select survey report map first.";
        MessageBox.Show(msg); return;
      }

      string ctrlFile = srcMap.MapFile;

      ShapeFileReader sr = new ShapeFileReader(ctrlFile);
      if (sr.Header.ShapeType != ShapeTypes.SHP_POINT)
      {
        msg = IsJp ? "選択された地図は、測量結果(ポイント)ではありません。" : "Select survey report map first.";
        MessageBox.Show(msg);
        sr.Close(); return;
      }

      GmiFile mf = new GmiFile(ctrlFile);
      GeoCoord mapCoord = mf.MapCoord;

      List<SurveyPoint> plist = new List<SurveyPoint>();
      ShpPoint sp = new ShpPoint();
      while (sr.ReadEntity(sp) > 0)
      {
        SurveyPoint spt = new SurveyPoint();
        // Any point with a nonzero Z aborts the whole report.
        if (sp is ShpPointZ && ((ShpPointZ)sp).Z != 0)
        {
          sr.Close();
          msg = IsJp ? "このバージョンでは高度の変動は設定できません。" : "This version cannot set the elevation number.";
          MessageBox.Show(msg);
          return;
        }
        spt.X = sp.X; spt.Y = sp.Y;
        // Attribute 1 (DispNo) is skipped; indices 2 to 6 follow the field order written by the
        // polygon command.
        spt.No = (string)sp.Attrs[0];
        spt.Direction = Convert.ToDouble((string)sp.Attrs[2]);
        spt.Slope = Convert.ToDouble((string)sp.Attrs[3]);
        spt.Distance = Convert.ToDouble((string)sp.Attrs[4]);
        spt.Declination = Convert.ToDouble((string)sp.Attrs[5]);
        spt.Time = Convert.ToDateTime((string)sp.Attrs[6]);
        plist.Add(spt);
      }

      sr.Close();
      if (plist.Count == 0)
      {
        msg = IsJp ? "測量点が１つもありません。" : "There is no survey point in mapfile.";
        MessageBox.Show(msg);
        return;
      }

      // The base point is the first whose No contains "*"; otherwise the first point is used.
      int bpIdx = 0;
      double basLon = plist[0].X, basLat = plist[0].Y;
      for (int i = 0; i < plist.Count; i++)
      {
        SurveyPoint p1 = plist[i];
        if (p1.No.Contains("*")) { bpIdx = i; basLon = p1.X; basLat = p1.Y; break; }
      }

      double resLen = 0, resArea = 0, resError = 0;

      // Built from the point file's path without its extension, e.g. site.shp gives sitelin.shp
      // and sitepgn.shp. Only the first entity of each is read.
      string lineFile = Path.ChangeExtension(ctrlFile, null) + "lin.shp";
      string pgnFile = Path.ChangeExtension(ctrlFile, null) + "pgn.shp";

      if (File.Exists(lineFile))
      {
        sr = new ShapeFileReader(lineFile);
        ShpPolyLine sl = new ShpPolyLine();
        if (sr.ReadEntity(sl) > 0)
        {
          resLen = Convert.ToDouble(sl.Attrs[0]);
          resArea = Convert.ToDouble(sl.Attrs[1]);
          resError = 0;
        }
        sr.Close();
      }
      // Read after the line file, so its values win when both exist; the line file carries no
      // error value.
      if (File.Exists(pgnFile))
      {
        sr = new ShapeFileReader(pgnFile);
        ShpPolygon sl = new ShpPolygon();
        if (sr.ReadEntity(sl) > 0)
        {
          resLen = Convert.ToDouble(sl.Attrs[0]);
          resArea = Convert.ToDouble(sl.Attrs[1]);
          resError = Convert.ToDouble(sl.Attrs[2]);
        }
        sr.Close();
      }

      //出力フォーマット選択
      string fmtFile = SelectExportForm();
      // An empty result means the format dialog was cancelled.
      if (fmtFile == "") return;

      //保存先の取得
      string initFolder = "";
      if (GIS.AppConfig.Contains(ctLastServeyReportFolder))
        initFolder = GIS.AppConfig[ctLastServeyReportFolder];
      if (!System.IO.Directory.Exists(initFolder)) initFolder = "";

      SaveFileDialog sfd = new SaveFileDialog();
      sfd.InitialDirectory = initFolder;
      sfd.FileName = IsJp ? DateTime.Now.ToString("yyyyMMdd") + "測量報告書.xls" : "SurveyReport.xls";
      sfd.Filter = IsJp ? "xlsファイル(*.xls,*.xlsx)|*.xls;*.xlsx"
        : "xls files(*.xls,*.xlsx)|*.xls;*.xlsx";
      if (sfd.ShowDialog() != DialogResult.OK) { sfd.Dispose(); return; }    
      string xlsFile = sfd.FileName;
      sfd.Dispose();
      GIS.AppConfig.Update(ctLastServeyReportFolder, Path.GetDirectoryName(xlsFile));

      if (!File.Exists(fmtFile))
      {
        msg = IsJp ? "書式定義ファイルが見つかりません。" : "Export format file not exist.";
        MessageBox.Show(msg);
        return;
      }
      try
      {
        // Overwrites any existing target, so the template's layout and named cells always come
        // from fmtFile.
        File.Copy(fmtFile, xlsFile, true);
      }
      catch
      {
        msg = IsJp ? "ファイルをコピーできません。" : "Fail to copy file.";
        MessageBox.Show(msg);
        return;
      }

      ExcelFile xls = new ExcelFile();
      xls.Open(xlsFile);

      Hashtable cns = new Hashtable();
      Hashtable addrs = new Hashtable();
      string vName = "Values";
      int cnt = 2;
      // The "Values" sheet lists names in column A from row 2 down to the first blank. cns maps
      // each name to its column B value and addrs maps it to that B cell's address, so settings
      // are read from cns and results written through addrs.
      while (true)
      {
        string key = xls.GetCellValue(vName, "A" + cnt.ToString());
        if (key == "") { break; }
        string adr = "B" + cnt.ToString();
        addrs.Add(key, adr);
        string val = xls.GetCellValue(vName, adr);
        cns.Add(key, val);
        cnt++;
      }

      string sheetName = (string)cns[IsJp ? "シート名" : "Sheet Name"];

      //ヘッダー基本情報
      string val1 = DateTime.Now.ToString("yyyy/MM/dd");
      xls.SetCellValue(vName, (string)addrs[IsJp ? "作成日" : "Date of creation"], val1); //作成日

      val1 = plist[0].Time.ToString("yyyy/MM/dd hh:mm:ss");
      xls.SetCellValue(vName, (string)addrs[IsJp ? "実施日" : "Implementation date"], val1); //実施日

      xls.SetCellValue(vName, (string)addrs[IsJp ? "起点番号" : "Starting point number"], bpIdx.ToString());  //起点番号
      val1 = LanvinexMath.SecondToDMS(basLat * 3600);
      xls.SetCellValue(vName, (string)addrs[IsJp ? "起点緯度" : "Starting point latitude"], val1);  //起点緯度
      val1 = LanvinexMath.SecondToDMS(basLon * 3600);
      xls.SetCellValue(vName, (string)addrs[IsJp ? "起点経度" : "Starting point longitude"], val1);
      val1 = string.Format("{0:F1}[{1}]", plist[0].Declination, IsJp ? "度" : "deg");
      xls.SetCellValue(vName, (string)addrs[IsJp ? "磁気偏角" : "Magnetic Declination"], val1);

      //測量結果サマリー
      val1 = resLen < 1000 ? string.Format("{0:F1}[m]", resLen)
        : string.Format("{0:F1}[km]", resLen / 1000);
      xls.SetCellValue(vName, (string)addrs[IsJp ? "延長" : "Length"], val1);
      // Below 10000 m2 the area stays in square metres, below 1000000 in hectares (25000 becomes
      // "2.5[ha]"), otherwise in square kilometres.
      if (resArea < 10000)
        val1 = string.Format("{0:F1}", resArea) + (IsJp ? "[㎡]" : "[m2]");
      else if (resArea < 1000000)
        val1 = string.Format("{0:F1}[ha]", resArea / 10000);
      else
        val1 = string.Format("{0:F1}", resArea / 1000000) + (IsJp ? "[k㎡]" : "[km2]");
      xls.SetCellValue(vName, (string)addrs[IsJp ? "面積" : "Area"], val1);
      val1 = resError < 1000 ? string.Format("{0:F1}[m]", resError)
        : string.Format("{0:F1}[km]", resError / 1000);
      xls.SetCellValue(vName, (string)addrs[IsJp ? "閉合誤差" : "Closing error"], val1);
      int ratio = 0;
      // E.g. a length of 500 with an error of 0.2 gives 2500, written "1/2500"; a zero error, or a
      // ratio truncated to 0, is written "0".
      if (resError != 0) ratio = (int)(resLen / resError);
      val1 = ratio != 0 ? string.Format("1/{0}", ratio) : "0";
      xls.SetCellValue(vName, (string)addrs[IsJp ? "閉合比" : "Closing ratio"], val1);

      ArrayList varray = new ArrayList();
      SurveyPoint spp = plist[plist.Count - 1];
      // The first point takes the last point's direction, slope and distance, and the last point
      // is then dropped from every column written below.
      plist[0].Direction = spp.Direction; plist[0].Slope = spp.Slope; plist[0].Distance = spp.Distance;
      plist.RemoveAt(plist.Count - 1);
      foreach (SurveyPoint sp1 in plist)
      {
        spp = sp1;
        varray.Add(spp.No);
      }
      // Each column goes to the range whose address the template lists under that name in cns.
      xls.SetRangeValues(sheetName, (string)cns[IsJp ? "測点番号" : "No"], varray);
      varray.Clear();
      foreach (SurveyPoint sp1 in plist)
      {
        spp = sp1;
        varray.Add(spp.Direction);
      }
      xls.SetRangeValues(sheetName, (string)cns[IsJp ? "方位角" : "Azimuthal angle"], varray);
      varray.Clear();
      foreach (SurveyPoint sp1 in plist)
      {
        spp = sp1;
        varray.Add(spp.Slope);
      }
      xls.SetRangeValues(sheetName, (string)cns[IsJp ? "高低角" : "Elevation angle"], varray);
      varray.Clear();
      foreach (SurveyPoint sp1 in plist)
      {
        spp = sp1;
        varray.Add(spp.Distance);
      }
      xls.SetRangeValues(sheetName, (string)cns[IsJp ? "斜距離" : "Slope distanse"], varray);

      //座標値の出力
      bool isXY = false;
      string str = (string)cns["座標系"];
      GeoCoord outCoord = GeoCoord.FromString(str);
      // For a plane system the axes are swapped, headed X and Y in metres and written with three
      // decimals; otherwise latitude and longitude are written in degrees, minutes and seconds.
      if (outCoord.IsPlaneCoord)
      {
        isXY = true;
        xls.SetCellValue(vName, (string)addrs[IsJp ? "縦座標タイトル" : "Y title"], "X");
        xls.SetCellValue(vName, (string)addrs[IsJp ? "縦座標単位" : "Y unit"], "[m]");
        xls.SetCellValue(vName, (string)addrs[IsJp ? "横座標タイトル" : "X title"], "Y");
        xls.SetCellValue(vName, (string)addrs[IsJp ? "横座標単位" : "X unit"], "[m]");
      }
      else 
      {
        xls.SetCellValue(vName, (string)addrs[IsJp ? "縦座標タイトル" : "Y title"],
          IsJp ? "緯度" : "latitude");
        xls.SetCellValue(vName, (string)addrs[IsJp ? "縦座標単位" : "Y unit"],
          IsJp ? "[度分秒]" : "[dms]");
        xls.SetCellValue(vName, (string)addrs[IsJp ? "横座標タイトル" : "X title"],
          IsJp ? "経度" : "longitude");
        xls.SetCellValue(vName, (string)addrs[IsJp ? "横座標単位" : "X unit"],
          IsJp ? "[度分秒]" : "[dms]");
      }

      GeoTransrator trr = new GeoTransrator(mapCoord, outCoord);
      trr.AxisSwap = isXY;
      xls.SetCellValue(vName, (string)addrs[IsJp ? "座標系名称" : "Coordinate name"],
        outCoord.ToDisplayString(GIS.IsLangJp));
      varray.Clear();
      foreach (SurveyPoint sp1 in plist)
      {
        spp = sp1;
        double x2 = 0, y2 = 0;
        // The latitude column takes the converted y and the longitude column the converted x, each
        // loop converting every point again.
        trr.Convert(spp.X, spp.Y, ref x2, ref y2);
        if (isXY)
          str = string.Format("{0:F3}", y2);
        else
          str = LanvinexMath.DegreeToDMS(y2);
        varray.Add(str);
      }
      xls.SetRangeValues(sheetName, (string)cns[IsJp ? "緯度" : "latitude"], varray);
      varray.Clear();
      foreach (SurveyPoint sp1 in plist)
      {
        spp = sp1;
        double x2 = 0, y2 = 0;
        trr.Convert(spp.X, spp.Y, ref x2, ref y2);
        if (isXY)
          str = string.Format("{0:F3}", x2);
        else
          str = LanvinexMath.DegreeToDMS(x2);
        varray.Add(str);
      }
      xls.SetRangeValues(sheetName, (string)cns[IsJp ? "経度" : "longitude"], varray);

      MapView view = MapView.ActiveMapView;
      // Captures the current map view and draws a bearing mark and a scale bar onto it before
      // inserting it at the template's "Recent" cell.
      System.Drawing.Image img = view.GetImage();
      System.Drawing.Graphics gp = System.Drawing.Graphics.FromImage(img);

      List<SkinItem> sits = new List<SkinItem>();
      sits.Add(new BearingMarkSkin(view));
      sits.Add(new ScaleBarSkin(view));

      foreach (SkinItem sit in sits)
      {
        sit.Visible = true;
        sit.OnViewResize();
        sit.DrawSkin(gp);
        sit.Dispose();
      }

      xls.AddPicture(sheetName, img, (string)cns[IsJp ? "近況図" : "Recent"]);
      img.Dispose(); img = null;

      string dPath = System.IO.Path.GetDirectoryName(ctrlFile);
      // Every image file with one of the listed extensions in the shapefile's folder is loaded.
      // The nth one is placed only if the template defines the key "attached" plus a two-digit
      // number, e.g. the third image needs "attached03".
      string[] files = System.IO.Directory.GetFiles(dPath, "*.*");
      string[] exts = ".bmp .jpg .gif .png .tif".Split(' ');

      List<System.Drawing.Image> imgs = new List<System.Drawing.Image>();
      foreach (string file in files)
      {
        string ext = System.IO.Path.GetExtension(file).ToLower();
        for (int i = 0; i < exts.Length; i++)
        {
          if (ext == exts[i]) { imgs.Add(System.Drawing.Image.FromFile(file)); break; }
        }
      }
      for (int i = 0; i < imgs.Count; i++)
      {
        string key = IsJp ? "付図" : "attached";
        key += (i + 1).ToString().PadLeft(2, '0');
        if (cns.ContainsKey(key))
          xls.AddPicture(sheetName, imgs[i], (string)cns[key]);
      }
      for (int i = 0; i < imgs.Count; i++) imgs[i].Dispose();
      imgs.Clear();

      xls.Save();
      xls.Dispose();

      // Opens the finished workbook with the shell's default handler for its extension.
      System.Diagnostics.Process.Start(xlsFile);
    }

    /// <summary>
    /// Returns "" unless the dialog ends with OK.
    /// </summary>
    private string SelectExportForm()
    {
      SelectFormatFileForm fm = new SelectFormatFileForm();
      DialogResult ret = fm.ShowDialog();
      string sFile = fm.SelectedFile;
      fm.Dispose();
      return ret == DialogResult.OK ? sFile : "";
    }

    /// <summary>
    /// Opens the language-specific PDF from the plugin folder; nothing happens if the file is
    /// absent.
    /// </summary>
    private void MenuToolShowHelp(object sender, EventArgs e)
    {
      string helpFile = GIS.Localizer.IsLangJp ? "周囲測量支援機能 操作ガイド.pdf"
        : "SurveyPluginGuide.pdf";

      string srcFile = m_appRootPath + "\\" + helpFile;
      if (File.Exists(srcFile)) System.Diagnostics.Process.Start(srcFile);
    }
  }
}
