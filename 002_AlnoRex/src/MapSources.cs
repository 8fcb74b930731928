/*
 * Keeps the list of open map sources and tracks which one is current, and opens maps singly or
 * from a project file. Opening one file runs the registered loader delegates in order until one
 * returns a map, which is then added and made current. Closing clears the map as current if
 * needed, calls its Close and removes it from the list. Setting Current tells the old map it is
 * going to the background and the new one that it is current. Project and map set opening go
 * through the application-wide GIS.Maps collection and bind each opened map to the active map
 * view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AlnoRex.Coordinate;

namespace AlnoRex
{
    // マップ集合クラス
    [CLSCompliant(true)]
    public class MapSources
    {
        private MapSource m_current = null; // カレントマップ
        private List<MapSource> m_maps = new List<MapSource>(); // マップ集合

        /// <summary>
        /// A loader returns null when it cannot open the file, which lets the next loader try.
        /// </summary>
        public delegate MapSource MapSourceLoader(string filename, MapOpenOptions options);

        // マップを開くデリゲート
        public List<MapSourceLoader> MapLoaders = new List<MapSourceLoader>();

        public MapSources()
        {
        }
        
        // マップ数
        public int Count
        {
            get { return m_maps.Count; }
        }

        // カレントマップ
        public MapSource Current
        {
            get { return m_current; }
            set 
            {
                // The notifications fire only on an actual change; assigning the same map again
                // does nothing.
                if (m_current != value)
                {
                    if (m_current != null)
                        m_current.OnBackgroundMap();
                    m_current = value;
                    if (m_current != null)
                        m_current.OnCurrentMap();
                }
            }
        }
        
        //　新規のマップを追加する
        public void Add(MapSource map)
        {
            // Unlike OpenMapSource, Add does not make the map current.
            m_maps.Add(map);
        }
        
        // マップＩＤでマップを取得する
        //   mapID : マップ ID
        public MapSource GetByMapID(int mapID)
        {
            // Returns the first map whose MapID matches, or null if none does.
            foreach (MapSource src in m_maps) {
                if (src.MapID == mapID)
                    return src;
            }
            return null;
        }
        
        // マップ名でマップを取得する
        //   mapName : 取得するマップのマップ名
        public MapSource GetByMapName(string mapName)
        {
            foreach (MapSource src in m_maps)
            {
                if (src.MapName == mapName)
                    return src;
            }
            return null;
        }
        
        // マップファイル名でマップを取得する
        //   mapFile : 取得するマップのファイル名
        public MapSource GetByMapFile(string mapFile)
        {
            foreach(MapSource src in m_maps)
            {
                // A suffix match lets a bare file name or partial path find a map that was opened
                // with a full path. The first match in list order is returned.
                if (src.MapFile == mapFile || src.MapFile.EndsWith(mapFile))
                    return src;
            }
            return null;
        }
        
        // マップ配列を index で取得する
        //   index : マップ配列の位置
        public MapSource this[int index] {
            get {
                return (MapSource)m_maps[index];
            }
        }
        
        // マップ配列を mapName で取得する
        //   mapName : 取得するマップ配列のマップ名
        public MapSource this[string mapName] {
            get {
                // An unknown name returns null instead of throwing.
                return GetByMapName(mapName);
            }
        }

        // 指定したファイル名のマップを開く
        //   mapSourceFile : マップファイル名
        //   options : マップを開く方法を指示
        public int OpenMapSource(string mapSourceFile, MapOpenOptions options)
        {
            // Project files are recognised by a .xml extension in any letter case. They return 0
            // rather than a map ID, because a project may open several maps.
            if (Path.GetExtension(mapSourceFile).ToLower() == ".xml")
            {
                OpenMapProject(mapSourceFile);
                return 0;
            }
            MapSource src = null;
            
            // デリゲートに設定された順序で試すことでマップ種類の不一致によって
            // マップを開くのを失敗することを回避する
            foreach (var loader in MapLoaders)
            {
                src = loader(mapSourceFile, options);
                if (src != null)
                {
                    m_maps.Add(src);
                    Current = src;
                    // Success returns the new map's ID, so -1 means every loader declined the
                    // file.
                    return src.MapID;

                }
            }

            return -1;  // 失敗

        }
        
        // マップを閉じる
        //   index : マップ配列の指定位置
        public void CloseMapSource(int index)
        {
            MapSource src = (MapSource)m_maps[index];
            // Clearing Current first means the map gets its background notification before it is
            // closed.
            if (src == this.Current)
            {
                this.Current = null;
            }
            src.Close();
            m_maps.RemoveAt(index);
        }
        
        // 指定したマップ名のマップを閉じる
        //   mapName : 閉じるマップマップ名
        public void CloseMapSourceByMapName(string mapName)
        {
            for (int i = 0; i < m_maps.Count; i++)
            {
                if (((MapSource)m_maps[i]).MapName == mapName)
                {
                    // Only the first map with this name is closed. The break is needed because
                    // CloseMapSource shifts the list.
                    CloseMapSource(i);
                    break;
                }
            }
        }
        
        // 指定したマップＩＤのマップを閉じる
        //   mapID : 閉じるマップ ID
        public void CloseMapSourceByMapID(int mapID)
        {
            for (int i = 0; i < m_maps.Count; i++)
            {
                if (((MapSource)m_maps[i]).MapID == mapID)
                {
                    CloseMapSource(i);
                    break;
                }
            }
        }
        
        // すべてのマップを閉じる
        public void CloseMapSourceAll()
        {
            this.Current = null;
            foreach (MapSource src in m_maps)
                src.Close();
            m_maps.Clear();
        }
        
        // マッププロジェクトファイルを開く
        // filename : プロジェクトファイル名
        public void OpenMapProject(string filename)
        {
            MapProjectFile mapProject = new MapProjectFile(filename);
            
			// The progress bar is opened and closed only when a main form exists.
			if (StdCtrls.GrmMainForm.MainForm != null)
				StdCtrls.GrmMainForm.MainForm.OpenProgressBar();
            int mapId = 0;
            MapView mapView = MapView.ActiveMapView;
            foreach (MapProjectFile.MapFileInfo mapInfo in mapProject.MapFiles)
            {
                // Entries without files are skipped. The first file is the main map, and any
                // further files are opened into the same map afterwards.
                string[] files = mapInfo.GetFiles();
                if (files == null || files.Length <= 0)
                    continue;
                    
                string mainMapFile = files[0];
                // A shape map without a GMI file gets one built from the project entry before
                // opening, so the loader finds the name, coordinate system and legends.
                if (mapInfo.MapType.ToLower() == "shape" &&
                    !GmiFile.IsExistGmiFile(mainMapFile))
                {
                    GmiFile gmi = new GmiFile(mainMapFile);
                    gmi.MapName = Path.GetFileNameWithoutExtension(mainMapFile);
                    gmi.MapCoord = mapInfo.MapCoord;
                    gmi.Intention = "";

                    bool jp = GIS.IsLangJp;
                    // Destination point and destination line maps, named in the current UI
                    // language, are marked with the GPS target intention.
                    if (gmi.MapName == (jp ? "目的地点" : "Destination point") ||
                        gmi.MapName == (jp ? "目的地線" : "Destination line"))
                        gmi.Intention = "GpsTargetPlace";
                    if (mapInfo.Legend != null)
                        gmi.Legend.Copy(mapInfo.Legend);
                    if (mapInfo.AttrLegends != null && mapInfo.AttrLegends.Count > 0)
                    {
                        gmi.AttrLegends.Clear();
                        gmi.AttrLegends.AddRange(mapInfo.AttrLegends);
                    }
                    gmi.Save(mainMapFile);
                }

                // Options are created fresh for each entry, so one entry's corner settings do not
                // carry into the next.
                var mapOptions = new MapOpenOptions();
                // マップ外接座標を指定された場合のオプション指定
                if (mapInfo.CornerCoords != null)
                {
                    mapOptions.UseSpecifiedCoord = true;
                    mapOptions.MapCoord = mapInfo.MapCoord;
                    mapOptions.CornerCoords = mapInfo.CornerCoords;
                }
                mapId = GIS.Maps.OpenMapSource(mainMapFile, mapOptions);
                
                // A map that no loader can open is skipped, and the rest of the project still
                // opens.
                if (mapId < 0)
                    continue;
                    
                MapSource map = GIS.Maps.GetByMapID(mapId);
				map.MapProjectFile = filename;
				
                for (int i = 1; i < files.Length; i++)
                {
                    map.Open(files[i], new MapOpenOptions());
                }
                
                // An empty name in the project keeps the name the loader gave the map.
                if (mapInfo.MapName != "")
                    map.MapName = mapInfo.MapName;
                
                map.Visible = mapInfo.Visible;
                
                if (mapView != null)
                    mapView.BindMapSource(mapId);
            }
            if (StdCtrls.GrmMainForm.MainForm != null)
                StdCtrls.GrmMainForm.MainForm.CloseProgressBar();
            
            // The project's home view is applied once, after all maps are open, and then the view
            // is redrawn.
            if (mapProject.HomeView != null && mapView != null)
            {
                mapView.ViewArea.Copy(mapProject.HomeView);
                mapView.Redraw();
            }
            
            if (GIS.AppMainForm != null)
                GIS.AppMainForm.MapSourceView.UpdateContents();
        }
		
		// マップセットを開く
        public void OpenMapSet(string fileName)
        {
            StdCtrls.GrmMainForm.MainForm.OpenProgressBar();
            // Null options are passed to the loaders here.
            int mapId = GIS.Maps.OpenMapSource(fileName, null);
            StdCtrls.GrmMainForm.MainForm.CloseProgressBar();
            if (mapId >= 0)
            {
                MapSource mapSource = GIS.Maps.GetByMapID(mapId);
                mapSource.MapProjectID = -1;
            }
            
            MapView mapView = MapView.ActiveMapView;
            if (mapId >= 0 && mapView != null)
            {
                mapView.BindMapSource(mapId);
                
                MapSource map = GIS.Maps.GetByMapID(mapId);
                
                // The map's home view is used only when its X, Y and Scale are all nonzero and the
                // current view does not already contain that point.
                if (map.HomeView.X != 0 && map.HomeView.Y != 0 && map.HomeView.Scale != 0)
                {
                    if (!mapView.HitTest(map.HomeView.X, map.HomeView.Y))
                        mapView.ViewArea.Copy(map.HomeView);
                }
                
                mapView.Redraw();
            }
            
            MapSourceView view = StdCtrls.GrmMainForm.MainForm.MapSourceView;
            if (view != null)
                view.UpdateContents();
        }
    }
}
