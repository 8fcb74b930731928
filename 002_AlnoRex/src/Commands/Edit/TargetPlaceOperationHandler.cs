using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using AlnoRex.StdCtrls;

namespace AlnoRex.Commands.Edit
{
    /// <summary>
    /// 目的地（GtpMapSource）の編集ハンドラ。要素の追加・移動・削除は通常の要素編集と同じで、
    /// 追加する目的地には名前（NAME 属性）を付ける。
    /// </summary>
    public class TargetPlaceOperationHandler : EditOperationHandler
    {
        /// <summary>
        /// Asks the name of the new place; cancelling the dialog drops the new place. The name
        /// goes to the NAME field, and any other field of the file gets the empty value the
        /// storage gives new objects ("0" for numbers, "" otherwise).
        /// </summary>
        protected override bool AddNewObject(GeoObject obj)
        {
            RegistJumpPlaceForm dlg = new RegistJumpPlaceForm();
            bool isOK = (dlg.ShowDialog(GIS.AppMainForm) == DialogResult.OK);
            if (isOK)
            {
                obj.ExtAttrs = new ArrayList();
                foreach (DataColumn col in GIS.Maps.Current.GetAttributeTable(true).Columns)
                {
                    if (col.Caption == "NAME") obj.ExtAttrs.Add(dlg.PlaceName);
                    else if (col.Caption != "ObjID") obj.ExtAttrs.Add(col.DataType == typeof(string) ? "" : "0");
                }
            }
            dlg.Dispose();
            return isOK;
        }
    }
}
