namespace AlnoRex
{
	// 属性表示カスタムクラス
	public class AttrCustomDrawer {
		// 属性を表示する
		// renderer : レンダラ
		// dp : 描画パラメータ
		// obj : 描画するオブジェクト
		public virtual void DrawAttr(MapRenderer renderer,
			MapRenderer.DrawParams dp, GeoObject obj) {
		}
	}
}
