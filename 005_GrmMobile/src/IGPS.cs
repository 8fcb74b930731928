using AlnoRex;
using AlnoRex.DataConvert.GPS;

namespace GrmMobile
{
	/// <summary>
	/// GPSアクセス機能を実装する型を表現するインターフェースです。
	/// </summary>
	public interface IGPS
	{
		/// <summary>
		/// リソースを開放します。
		/// </summary>
		void Dispose();

		/// <summary>
		/// GPS受信データを保存しているかどうかを取得，設定します。
		/// </summary>
		bool Logging { get;set;}
		/// <summary>
		/// 受信したGPSデータをファイルに保存するかどうかを取得，設定します。
		/// </summary>
		bool LogSave { get;set;}
		/// <summary>
		/// GPSスナップショットを取得します。
		/// </summary>
		GpsSnapShot SnapShot { get;}

		/// <summary>
		/// GPSスナップショットを作成します。
		/// </summary>
		void MakeSnapShot();

		/// <summary>
		/// インスタンスが指定したデバイスにコネクトします。
		/// </summary>
		/// <returns>成功した場合はtrue、失敗した場合はfalseです。</returns>
		bool Connect();

		/// <summary>
		/// インスタンスがコネクトしているGPSデバイスを切断します。
		/// </summary>
		/// <returns>成功した場合はtrue、失敗した場合はfalseです。</returns>
		bool Disconnect();

		/// <summary>
		/// ログ中のデータを取得します。
		/// </summary>
		/// <returns>ログ中のデータです。</returns>
		string GetLoggingData();

		/// <summary>
		/// GPSデータのトラッキングを開始します。
		/// </summary>
		/// <param name="interval">何ミリ秒単位か</param>
		void StartTracking(int interval);

		/// <summary>
		/// GPSデータのトラッキングを終了します。
		/// </summary>
		void StopTracking();

		/// <summary>
		/// SnapShotを取得します。
		/// </summary>
		/// <returns>SnapShot配列 または null</returns>
		GpsSnapShot[] GetTrackingSnapShots();

		/// <summary>
		/// 最後の例外のメッセージを取得します。
		/// </summary>
		string LastError { get;}
	}
}
