/*
 * Data contracts for reading a JSON tile-layer description with DataContractJsonSerializer:
 * MapInfoJson maps the top-level keys and MapInfoPropertiesJson the nested properties object. No
 * DataMember sets a Name, so each JSON key must match its property name exactly, case included.
 * Keys absent from the JSON leave their property null. Zoom levels and years are typed as strings
 * here and need converting by the caller.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace AlnoRex
{
    /// <summary>
    /// Jsonデシリアライズ用クラス
    /// </summary>
    [DataContract]
    class MapInfoJson
    {
        [DataMember]
        public string tilejson { get; set; }
        
        [DataMember]
        public string name { get; set; }
        
        [DataMember]
        public string description { get; set; }
        
        [DataMember]
        public string attribution { get; set; }
        
        [DataMember]
        public string legend { get; set; }
        
        [DataMember]
        public string scheme { get; set; }
        
        /// <summary>
        /// One string per element of the JSON tiles array.
        /// </summary>
        [DataMember]
        public List<string> tiles { get; set; }
        
        [DataMember]
        public string minzoom{ get; set; }
        
        [DataMember]
        public string maxzoom { get; set; }
        
        [DataMember]
        public List<string> bounds { get; set; }
        
        /// <summary>
        /// Filled from a nested JSON object; null when the document has no properties key.
        /// </summary>
        [DataMember]
        public MapInfoPropertiesJson properties { get; set; }
    }
}

namespace AlnoRex
{
    /// <summary>
    /// Jsonデシリアライズ用クラス
    /// </summary>
    [DataContract]
    class MapInfoPropertiesJson
    {
        [DataMember]
        public string map_id { get; set; }

        [DataMember]
        public string layer_name { get; set; }

        [DataMember]
        public string max_data_zoom { get; set; }

        [DataMember]
        public string min_data_zoom { get; set; }

        [DataMember]
        public string publication_year { get; set; }

        [DataMember]
        public string map_series_name { get; set; }

        [DataMember]
        public string map_catalogue_url { get; set; }
    }
}
