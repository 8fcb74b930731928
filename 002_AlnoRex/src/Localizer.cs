/*
 * Keeps the current language, culture and unit type, and offers fixed metric-to-imperial
 * conversions. The constructor sets the culture once from the thread's CurrentCulture: JP for ja
 * and US for anything else. The language starts as Japanese whatever the culture and changes only
 * through CurrentLanguage. IsLangJp and IsCultureJp read these two settings separately.
 */
using System.Text;

namespace AlnoRex {
  public class Localizer{

    static private double m_foot = 0.3048;		//３０．４８ｃｍ＝１ｆｅｅｔ
    static private double m_inch = 0.0254;		//２．５４ｃｍ＝１ｉｎｃｈ

    static private double m_km_p_mile =1.609344;  //1mile = 1.609344km

    public enum Cultures : byte{
      JP = 0x1, 
      US = 0x2
    }

    public enum Languages : byte {
      Japanese = 0x1,
      English = 0x2
    }

    public enum UnitTypes : byte {
      MKS = 0x1,
      FeetPound = 0x2
    }


    private Cultures         m_currentCultrue   = Cultures.JP;
    private Languages        m_currentLanguage  = Languages.Japanese;
    private UnitTypes        m_currentUnitType  = UnitTypes.MKS;


    public bool IsUseShiftJIS = false;

    //コンストラクタ
    public Localizer() {

      if (System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName != "ja")
        m_currentCultrue = Cultures.US;
    }

    //廃棄メソッド
    public void Dispose() {
    }

    public Languages CurrentLanguage {
      get { return this.m_currentLanguage; }
      set { this.m_currentLanguage = value; }
    }

    public bool IsLangJp {
      get { return this.m_currentLanguage == Languages.Japanese; }
    }
    public bool IsCultureJp {
      get { return this.m_currentCultrue == Cultures.JP; }
    }


    public UnitTypes CurrentUnitType {
      set { this.m_currentUnitType = value; }
      get { return this.m_currentUnitType; }
    }

    public System.Text.Encoding CurrentEncoding {

      get {
        // The encoding depends only on IsUseShiftJIS: Shift_JIS when it is set, UTF-8 otherwise.
        if (IsUseShiftJIS)
          return System.Text.Encoding.GetEncoding("Shift_JIS");
        else
          return System.Text.Encoding.UTF8;
      }
    }

    public string CurrentFontName {
      get {
        if (this.IsCultureJp)
          return "メイリオ";
        else
          return "Meiryo UI";
      }

    }

    //=================================================================


    #region 距離変換

    static public double MeterToFeet(double meter) {
      // Dividing by 0.3048 turns 1 meter into about 3.2808 feet; FeetToMeter multiplies back.
      return meter / m_foot;
    }

    static public double FeetToMeter(double feet) {
      return feet * m_foot;
    }

    static public double InchToMeter(double inch) {
      return inch * m_inch;
    }

    static public double KmToMile(double km) {
      // Dividing by 1.609344 means 1.609344 km returns exactly 1 mile.
      return km / m_km_p_mile;
    }

    #endregion
  }
}
