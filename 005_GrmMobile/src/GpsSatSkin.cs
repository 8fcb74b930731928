using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Text;
using System.IO.Ports;
#if !PocketPC && !DESIGN
using System.Device.Location;
#endif

namespace GrmMobile
{
	public class GpsSatSkin : AlnoRex.SkinItem
	{
		private Bitmap m_skinImageRed = null;
		private Bitmap m_skinImageGreen = null;

		private int m_styleMode = 0;
		private string  m_gpsPortLog = "";
		private GpsSnapShot m_gpsSnapShot = new GpsSnapShot();

		public GpsSatSkin(AlnoRex.MapView view) : base(view)
		{
			m_skinImageRed = GrmMobile.Properties.Resources.GpsRed;
			m_skinImageRed.MakeTransparent( Color.FromArgb(128,128,128) );
			
			m_skinImageGreen = GrmMobile.Properties.Resources.GpsGreen;
			m_skinImageGreen.MakeTransparent( Color.FromArgb(128,128,128) );
		}

		public override void Dispose()
		{
			if(m_skinImageRed != null)
				m_skinImageRed.Dispose();

			if(m_skinImageGreen != null)
				m_skinImageGreen.Dispose();
		}

		public override void DrawSkin( Graphics g )
		{
			if(this.Visible == false)
				return;
			
			AlnoRex.MapView view = this.View as AlnoRex.MapView;

			if(m_skinImageRed == null || m_skinImageGreen == null)
				return;


			int height = 48;
			Rectangle r = new Rectangle(5, view.Height-5-height, height, height);

			if(m_gpsSnapShot.Position.X != 0 && m_gpsSnapShot.Position.Y != 0)
			{
				AlnoRex.Coordinate.GeoCoord srcCoord = new AlnoRex.Coordinate.GeoCoord( AlnoRex.Coordinate.GeoCoordTypes.JGD2001, AlnoRex.Units.Second );
				AlnoRex.Coordinate.GeoTransrator xyformer = new AlnoRex.Coordinate.GeoTransrator( srcCoord, AlnoRex.GIS.SystemCoord );
				double sysx = 0, sysy = 0;
				xyformer.Convert( m_gpsSnapShot.Position.X, m_gpsSnapShot.Position.Y, ref sysx, ref sysy );

				PointF devi = view.SystemToScreen( sysx, sysy );

				Brush b = (m_gpsSnapShot.Position.SatN < 4 ? Brushes.Red : Brushes.LightGreen);
				Pen pen = (m_gpsSnapShot.Position.SatN < 4 ? Pens.DarkRed : Pens.DarkGreen);
				int dia = 12;
				g.FillEllipse( b, devi.X - dia / 2, devi.Y - dia / 2, dia, dia );
				g.DrawEllipse( pen, devi.X - dia / 2, devi.Y - dia / 2, dia, dia );
			}

			if(m_styleMode == 1)
			{
				Rectangle r2 = new Rectangle(5, view.Height - 220-5, 200, 220);
				this.Bounds = r2;

				int radSat = 4;

				//背景色
				Brush bField = new SolidBrush(Color.FromArgb(128,Color.Black));
				g.FillRectangle(bField, this.Bounds);
				bField.Dispose();

				//表示位置
				string msg = AlnoRex.GIS.Localizer.IsLangJp ? "衛星" : "Sats";
				msg = msg + string.Format(":{0},PDOP:{1:F1}", m_gpsSnapShot.Position.SatN, m_gpsSnapShot.Position.PDOP);
				SizeF sz = g.MeasureString(msg, view.Font);
				SolidBrush b = new SolidBrush(Color.White);
				g.DrawString(msg, view.Font, b, r2.Left, r2.Top );
				b.Dispose();

				//表示位置
				int rad = (Math.Min(r2.Width, r2.Height) - 10)/2;
				int cx = r2.Left + r2.Width / 2;
				int cy = r2.Bottom - rad - 5;

				Rectangle rc = new Rectangle(cx - rad, cy - rad, 2 * rad, 2 * rad);
				b = new SolidBrush(Color.FromArgb(128,Color.RoyalBlue));
				g.FillEllipse(b, rc);
				Pen p = new Pen(Color.White);
				g.DrawEllipse(p, rc);

				g.DrawLine( p, cx-rad-2, cy, cx+rad+2, cy );
				g.DrawLine( p, cx, cy-5, cx, cy+5 );

				//表示位置を用意
				GpsSatelliteInfo[] infos = m_gpsSnapShot.SatelliteInfos;
				if(infos != null && infos.Length > 0)
				{
					for(int i=0; i<infos.Length; i++)
					{
						if(infos[i].Visible == false)
							continue;

						double len = 0;
						int xpos = 0, ypos = 0;
						len = (rad) * Math.Cos(infos[i].Elevation * Math.PI/180);
						xpos = (int)(cx + len * Math.Sin(infos[i].Azimuth * Math.PI/180) + 0.5);
						ypos = (int)(cy - len * Math.Cos(infos[i].Azimuth * Math.PI/180) + 0.5);

						//捕捉衛星のみ
						if(infos[i].Used == true)
						{
							p.Color = Color.Yellow;
							b.Color = Color.Orange;
						}
						else
						{
							p.Color = Color.White;
							b.Color = Color.DarkGray;
						}
						p.Width = 1;
						g.FillEllipse( b, xpos-radSat, ypos-radSat, 2*radSat, 2*radSat );
						g.DrawEllipse( p, xpos-radSat, ypos-radSat, 2*radSat, 2*radSat );
						b.Color = Color.Black;
						g.DrawString( infos[i].ID.ToString(), view.Font, b, xpos, ypos+radSat );
					}
				}

				p.Dispose();
				b.Dispose();
			}
			else if(m_styleMode == 2)
			{
				int satN = 10;
				int dw = 32 * AlnoRex.GIS.TabletPCScaling;
				int dw2 = dw + 4;
				int hi = 160 * AlnoRex.GIS.TabletPCScaling;
				Rectangle r2 = new Rectangle(5, view.Height - 220 * AlnoRex.GIS.TabletPCScaling - 5, dw2 * satN + 10, 220 * AlnoRex.GIS.TabletPCScaling);
				this.Bounds = r2;

				SolidBrush b = new SolidBrush(Color.FromArgb(128,Color.Black));
				g.FillRectangle(b, this.Bounds);
				b.Dispose();

				string msg = AlnoRex.GIS.Localizer.IsLangJp ? "衛星" : "Sats";
				msg = msg + string.Format(":{0},PDOP:{1:F1}", m_gpsSnapShot.Position.SatN, m_gpsSnapShot.Position.PDOP);
				SizeF sz = g.MeasureString(msg, view.Font);
				b = new SolidBrush(Color.White);
				g.DrawString(msg, view.Font, b, r2.Left, r2.Top );


				Pen p = new Pen(Color.White);
				GpsSatelliteInfo[] infos = m_gpsSnapShot.SatelliteInfos;
				if(infos != null && infos.Length > 0)
				{
					//設定
					ArrayList alInfos = new ArrayList();
					for(int i=0; i<infos.Length; i++)
					{
						if(infos[i].Visible == false)
							continue;

						//SNR値の降順ソート
						if(alInfos.Count == 0)
							alInfos.Add(infos[i]);
						else
						{
							for(int j=0; j<alInfos.Count; j++)
							{
								if(infos[i].SNR > ((GpsSatelliteInfo)alInfos[j]).SNR)
								{
									alInfos.Insert(j, infos[i]);
									break;
								}

								if(j == alInfos.Count-1)
								{
									alInfos.Add(infos[i]);
									break;
								}
							}
						}
					}

					//表示
					int n = 0;
					Rectangle rc = new Rectangle();
					float padX = (dw - g.MeasureString("00", view.Font).Width) / 2;

					foreach(GpsSatelliteInfo info in alInfos)
					{
						rc.X = r2.Left + 5 + dw2 * n;
						rc.Y = r2.Top + (int)(sz.Height) + 5;
						rc.Width = dw;
						rc.Height = hi;

						//枠
						p.Color = Color.White;
						g.DrawRectangle( p, rc );

						//捕捉衛星のみ
						if(info.Used == true)
						{
							p.Color = Color.Yellow;
							b.Color = Color.Orange;
						}
						else
						{
							p.Color = Color.White;
							b.Color = Color.DarkGray;
						}

						//信号値バー
						rc.Height = (int)(hi * info.SNR / 90.0 + 0.5);
						rc.Y += hi - rc.Height;
						g.FillRectangle( b, rc );
						g.DrawRectangle( p, rc );

						//数値
						b.Color = Color.White;
						g.DrawString( info.SNR.ToString(), view.Font, b, rc.Left + padX, rc.Top );

						//衛星IDは下に枠外
						b.Color = Color.White;
						int y2 = r2.Top + (int)(sz.Height) + 5;
						g.DrawString( info.ID.ToString().PadLeft(2, '0'), view.Font, b, rc.Left + padX, y2 );
					
						n++;
						if(n >= satN)
							break;
					}
				}

				p.Dispose();
				b.Dispose();
			}
			else if(m_styleMode == 3)
			{
				Rectangle r2 = new Rectangle(5, view.Height - 220 * AlnoRex.GIS.TabletPCScaling - 5, view.Width, 220 * AlnoRex.GIS.TabletPCScaling);
				this.Bounds = r2;

				// 色つき背景
				Brush b = new SolidBrush(Color.FromArgb(128,Color.Black));
				g.FillRectangle(b, this.Bounds);
				b.Dispose();

				//行数
				int lineHeight = (int)(g.MeasureString("AAA", view.Font).Height + 0.5);
				int maxLine = r2.Height / lineHeight;

				//一定行以上であれば一つづつ送って行く
				string[] strs = m_gpsPortLog.Split('\n');
				b = new SolidBrush(Color.White);

				string remain = "";
				if(strs.Length > maxLine)
				{
					for(int i=0; i<maxLine; i++)
					{
						g.DrawString(strs[strs.Length - maxLine + i], view.Font, b, r2.Left, r2.Top + i*lineHeight);
						remain += strs[strs.Length - maxLine + i];
					}
				}
				else
				{
					for(int i=0; i<strs.Length; i++)
					{
						g.DrawString(strs[i], view.Font, b, r2.Left, r2.Top + i*lineHeight);
						remain += strs[i];
					}
				}

				m_gpsPortLog = remain.Replace("\r", "\r\n");
				b.Dispose();
			}
			else
			{
				this.Bounds = r;
			}

			//最後に指標を描く
			Bitmap skinimg = m_gpsSnapShot.Position.SatN < 4 ? m_skinImageRed : m_skinImageGreen;
			System.Drawing.Imaging.ImageAttributes att = new System.Drawing.Imaging.ImageAttributes();
			att.SetColorKey( Color.FromArgb(128,128,128), Color.FromArgb(128,128,128) );
			g.DrawImage(skinimg, r, 0, 0, skinimg.Width, skinimg.Height, GraphicsUnit.Pixel, att);
		}

		public override void OnMouseDown( MouseEventArgs e )
		{
			m_styleMode++;
			if(m_styleMode > 3)
				m_styleMode = 0;
			this.View.Refresh();
		}

		public void UpdateSatsInfo( GpsSnapShot snap )
		{
			m_gpsSnapShot.Copy( snap );
			this.View.Refresh();
		}

		public void UpdateGpsPortLog(string log)
		{
			if(m_styleMode == 3)
			{
				m_gpsPortLog += log;
				this.View.Refresh();
			}
			else
				m_gpsPortLog = "";
		}
	}
}
