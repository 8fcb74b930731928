/*
 * User control pairing a coordinate-system list, which fills the remaining width, with a unit list
 * docked on the right. m_coords is loaded once in the constructor and stays parallel to the
 * coordinate combo items, so SelectedIndex indexes both. Each coordinate change refills the unit
 * list: length units for plane systems and angle units otherwise. SelectedCoordChanged fires only
 * for changes the combo itself raises, not for direct calls with null arguments.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

namespace AlnoRex.StdCtrls
{
	/// <summary>
	/// 座標系選択ボックス、座標系・単位選択に使用する復合コントロールです。
	/// </summary>
	public class CoordSelectBox : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ComboBox comboBoxUnit;
		private System.Windows.Forms.ComboBox comboBoxCoords;

		private Coordinate.GeoCoord[] m_coords = null;
		private Units[] m_units = null;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// 座標系を変更イベントの登録／登録解除を行います。
		/// </summary>
		public event System.EventHandler SelectedCoordChanged;
		
		/// <summary>
		/// CoordSelectBoxインスタンスを初期化します。
		/// </summary>
		public CoordSelectBox()
		{
			InitializeComponent();

			bool isJp = GIS.IsLangJp;
			m_coords = Coordinate.GeoCoord.EnumUsableCoordsWithZones();
			foreach (Coordinate.GeoCoord coord in m_coords)
				comboBoxCoords.Items.Add(coord.ToDisplayString(isJp));
			// Setting the index already triggers the handler attached in InitializeComponent;
			// index 30 requires at least 31 usable systems.
			comboBoxCoords.SelectedIndex = 30;
			// Called directly with null so the unit list is filled without raising
			// SelectedCoordChanged.
			comboBoxCoords_SelectedIndexChanged(this, null);
		}

		/// <summary>
		/// コントロールをクリーンアップします。(内部使用メソッド)
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region コンポーネント デザイナで生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.comboBoxUnit = new System.Windows.Forms.ComboBox();
			this.comboBoxCoords = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// comboBoxUnit
			// 
			this.comboBoxUnit.Dock = System.Windows.Forms.DockStyle.Right;
			this.comboBoxUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxUnit.ItemHeight = 12;
			this.comboBoxUnit.Location = new System.Drawing.Point(156, 0);
			this.comboBoxUnit.Name = "comboBoxUnit";
			this.comboBoxUnit.Size = new System.Drawing.Size(72, 20);
			this.comboBoxUnit.TabIndex = 22;
			// 
			// comboBoxCoords
			// 
			this.comboBoxCoords.Dock = System.Windows.Forms.DockStyle.Fill;
			this.comboBoxCoords.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxCoords.ItemHeight = 12;
			this.comboBoxCoords.Location = new System.Drawing.Point(0, 0);
			this.comboBoxCoords.Name = "comboBoxCoords";
			this.comboBoxCoords.Size = new System.Drawing.Size(156, 20);
			this.comboBoxCoords.TabIndex = 21;
			this.comboBoxCoords.SelectedIndexChanged += new System.EventHandler(this.comboBoxCoords_SelectedIndexChanged);
			// 
			// CoordSelectBox
			// 
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.comboBoxCoords);
			this.Controls.Add(this.comboBoxUnit);
			this.Name = "CoordSelectBox";
			this.Size = new System.Drawing.Size(228, 20);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// 選択座標系のプロパティです。
		/// </summary>
		public Coordinate.GeoCoord SelectedCoord
		{
			// With nothing selected the index is -1 and the array access throws.
			get{return m_coords[comboBoxCoords.SelectedIndex];}
			set
			{
				int index = 0;
				foreach (Coordinate.GeoCoord coord in m_coords)
				{
					// Systems match on Coord and Zone together; if none matches, the selection is
					// left unchanged.
					if (coord.Coord == value.Coord && coord.Zone == value.Zone)
					{
						comboBoxCoords.SelectedIndex = index;
						// Called directly so units are refreshed even when the index did not
						// change, since setting the same index raises no event.
						this.comboBoxCoords_SelectedIndexChanged(this, null);
						comboBoxCoords.Update();
						break;
					}
					index++;
				}
			}
		}

		private void comboBoxCoords_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (comboBoxCoords.SelectedIndex < 0) return;
			bool isJp = GIS.IsLangJp;
			Coordinate.GeoCoord coord = this.SelectedCoord;
			comboBoxUnit.Items.Clear();
			if (coord.IsPlaneCoord)
			{
				m_units = UnitUtil.EnumLengthUnits();
				foreach (Units unit in m_units)
					comboBoxUnit.Items.Add(UnitUtil.ToDisplayString(unit, isJp));
				comboBoxUnit.SelectedIndex = 1;
			}
			else
			{
				m_units = UnitUtil.EnumAngleUnits();
				foreach (Units unit in m_units)
					comboBoxUnit.Items.Add(UnitUtil.ToDisplayString(unit, isJp));
				comboBoxUnit.SelectedIndex = 2;
			}
			// A null EventArgs marks a call from code, so the event is raised only for
			// combo-driven changes.
			if (this.SelectedCoordChanged != null && e != null) this.SelectedCoordChanged(this, e);
		}
	}
}
