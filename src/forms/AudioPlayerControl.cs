/*
 * Shows and drives audio playback in a WinForms panel. Button clicks and seek-bar drags call the
 * shared AudioPlayer.Instance, while the volume bar and speaker icon work through
 * BassController.Instance. Outside code pushes player state in by calling UpdateAudioInfo with an
 * AudioPlayerInfo snapshot. That call refreshes the buttons, title, position bar, download mark,
 * neighbour tracks and time labels. The previous and next fields are filled by UpdateAudioInfo and
 * played by the navigation handlers. lastTrackerPosition lets the position handler tell
 * programmatic moves from user drags.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.nntp.audio;
using NntpApp.util;
using NntpApp.util.bass;

namespace NntpApp.forms
{
	public class AudioPlayerControl : UserControl
	{
		public const int DefaultHeight = 85;

		/// <summary>
		/// Level on the 0..100 volume bar to restore when the speaker icon is clicked while muted.
		/// It starts at 50 and is overwritten each time a click mutes.
		/// </summary>
		private int unmuteVolume = 50;
		/// <summary>
		/// Last value UpdateAudioInfo wrote to the 0..1000 position bar. The position handler seeks
		/// only when the bar differs from it.
		/// </summary>
		private int lastTrackerPosition = 0;

		/// <summary>
		/// Neighbour tracks from the latest snapshot, null when there is none. The Previous and
		/// Next click handlers play whatever is stored here at click time.
		/// </summary>
		private AudioPlayerObject previous = null;
		private AudioPlayerObject next = null;

		private System.ComponentModel.IContainer components = null;
		private PanelSeperatorControl panelSeperatorControl;
		private Label labelTitle;
		private PictureBox pictureBoxVolume;
		private Label labelTimeLeft;
		private Label labelTimeRight;
		private ImageButton imageButtonPlay;
		private ImageButton imageButtonPause;
		private ImageButton imageButtonStop;
		private XTrackBar trackBarPosition;
		private XTrackBar trackBarVolume;
		private ImageButton imageButtonNext;
		private ImageButton imageButtonPrevious;

		/// <summary>
		/// InitializeComponent must run first, because every later step reads the child controls it
		/// creates.
		/// </summary>
		public AudioPlayerControl()
		{
			this.InitializeComponent();
			WinUtil.InitColors(this);
			// Player, volume and image setup runs only outside the designer.
			if (!this.DesignMode)
			{
				this.InitImages();
				this.InitVolume();
				this.InitEvents();
			}
		}

		/// <summary>
		/// Only Previous and Next get a disabled image, since they are the only buttons this class
		/// disables.
		/// </summary>
		private void InitImages()
		{
			this.SetVolumeImage();
			this.InitButton(this.imageButtonPlay, Images.ControlPlayWhite, Images.ControlPlayActive, null);
			this.InitButton(this.imageButtonPause, Images.ControlPauseWhite, Images.ControlPauseActive, null);
			this.InitButton(this.imageButtonStop, Images.ControlStopWhite, Images.ControlStopActive, null);
			this.InitButton(this.imageButtonPrevious, Images.ControlPreviousWhite, Images.ControlPreviousActive, Images.ControlPrevious);
			this.InitButton(this.imageButtonNext, Images.ControlNextWhite, Images.ControlNextActive, Images.ControlNext);

			// Both stay disabled until UpdateAudioInfo finds a neighbouring track.
			this.imageButtonPrevious.IsEnabled = false;
			this.imageButtonNext.IsEnabled = false;

			this.BackgroundImage = Images.Background2;
		}

		/// <summary>
		/// Closing the panel through the separator's close button stops playback, just as the Stop
		/// button does.
		/// </summary>
		private void InitEvents()
		{
			this.imageButtonPlay.ButtonClicked += delegate(object a, EventArgs b) { AudioPlayer.Instance.Continue(); };
			this.imageButtonPause.ButtonClicked += delegate(object a, EventArgs b) { AudioPlayer.Instance.Pause(); };
			this.imageButtonStop.ButtonClicked += delegate(object a, EventArgs b) { AudioPlayer.Instance.Stop(); };

			this.panelSeperatorControl.ClickClose += delegate(object a, EventArgs b) { AudioPlayer.Instance.Stop(); };

			this.trackBarPosition.ValueChanged += delegate()
			{
				// Only a user drag makes Value differ from lastTrackerPosition. The bar runs
				// 0..1000, so Value * 0.001 is the fraction of the track, e.g. 250 gives 0.25.
				if (this.trackBarPosition.Value != this.lastTrackerPosition)
				{
					AudioPlayer.Instance.Seek(this.trackBarPosition.Value * 0.001);
				}
			};

			this.imageButtonPrevious.ButtonClicked += delegate(object a, EventArgs b)
			{
				if (this.previous != null)
				{
					AudioPlayer.Instance.Play(this.previous);
				}
			};
			this.imageButtonNext.ButtonClicked += delegate(object a, EventArgs b)
			{
				if (this.next != null)
				{
					AudioPlayer.Instance.Play(this.next);
				}
			};
		}

		/// <summary>
		/// Reads the level back from BassController rather than from the bar, so the icon follows
		/// the applied volume. For example, 40 falls in the 33..65 band and shows SoundLow.
		/// </summary>
		private void SetVolumeImage()
		{
			int volume = BassController.Instance.GetVolume();
			Image img = null;
			// Icon bands on the 0..100 volume scale: 0 is mute, 1-32 none, 33-65 low, 66 and up
			// full.
			if (volume <= 0)
			{
				img = Images.SoundMute;
			}
			else if (volume < 33)
			{
				img = Images.SoundNone;
			}
			else if (volume < 66)
			{
				img = Images.SoundLow;
			}
			else
			{
				img = Images.Sound;
			}

			if (img != null)
			{
				this.pictureBoxVolume.Image = img;
			}
		}

		/// <summary>
		/// The bar is set before the handler is attached, so this initial sync does not call
		/// SetVolume with the value just read.
		/// </summary>
		private void InitVolume()
		{
			this.trackBarVolume.Value = BassController.Instance.GetVolume();
			this.trackBarVolume.ValueChanged +=
				delegate
				{
					BassController.Instance.SetVolume(this.trackBarVolume.Value);
					this.SetVolumeImage();
				};
		}

		/// <summary>
		/// The active image serves for both hover and press. imgDisabled may be null for buttons
		/// that are never disabled.
		/// </summary>
		private void InitButton(ImageButton button, Image imgNormal, Image imgActive, Image imgDisabled)
		{
			button.ImageNormal = imgNormal;
			button.ImageMouseOver = imgActive;
			button.ImageClick = imgActive;
			button.ImageDisabled = imgDisabled;
			button.OffsetMouseOver = new System.Drawing.Point(0, 0);
			// Pressed buttons shift by one pixel; hovering does not move them.
			button.OffsetClick = new System.Drawing.Point(1, 1);
		}

		/// <summary>
		/// Example: at volume 70 a click stores 70 and sets the bar to 0; a second click sets it
		/// back to 70.
		/// </summary>
		private void pictureBoxVolume_Click(object sender, EventArgs e)
		{
			int volume = this.trackBarVolume.Value;
			// Volume 0 counts as muted. Clicking restores the level saved before muting, or 50 if
			// no mute has happened yet.
			if (volume == 0)
			{
				this.trackBarVolume.Value = this.unmuteVolume;
			}
			else
			{
				this.unmuteVolume = volume;
				// Setting the bar fires its ValueChanged handler, which applies the volume and
				// swaps the icon.
				this.trackBarVolume.Value = 0;
			}
		}

		/// <summary>
		/// Refreshes buttons, title, seek bar, download mark, neighbours and times from one player
		/// snapshot.
		/// </summary>
		public void UpdateAudioInfo(AudioPlayerInfo info)
		{
			this.imageButtonPlay.IsActive = info.IsPlaying;
			this.imageButtonPause.IsActive = info.IsPaused;
			this.imageButtonStop.IsActive = info.IsStopped;

			// info and info.Audio are dereferenced without checks, so callers must pass both
			// non-null.
			this.labelTitle.Text = info.Audio.GetTitle();
			// Example for the bar mapping below: Position 90 s with Length 240 s gives ratio
			// 0.375, so the bar value is 375. Position 250 s with the same length gives 1042,
			// which is clamped to 1000.
			TimeSpan elapsed = TimeSpan.Zero;
			TimeSpan remaining = TimeSpan.Zero;

			// Tracks shorter than one second get ratio 0, which also avoids dividing by a zero
			// length.
			double positionRatio = (info.Length >= TimeSpan.FromSeconds(1)) ? info.Position.TotalSeconds / info.Length.TotalSeconds : 0;
			// there are problems with some files, position > length, so we restrict it to max. 100% !
			int positionValue = Math.Min(1000, Math.Max(0, (int)Math.Round(positionRatio * 1000)));
			
			// btw is position.TotalSeconds == 0 for some superfast sweeps, so we need to check timings of position update to ignore superfast backsweeps
			int positionDiff = positionValue - this.trackBarPosition.Value;
			// Write the bar only on forward moves, jumps back of 5 or more (of 1000), or near the
			// start. Small backward jitters are dropped so the knob does not flicker, for example
			// 500 to 498.
			if ((positionDiff > 0) || (positionDiff <= -5) || (positionValue <= 5))
			{
				// Store the programmatic value first so the ValueChanged handler sees it equal and
				// does not seek back to where playback already is.
				this.lastTrackerPosition = positionValue;
				this.trackBarPosition.Value = positionValue;
			}

			// The downloaded mark is never drawn behind the play knob. The ratio is scaled to the
			// same 0..1000 range and clamped.
			this.trackBarPosition.AvailableValue = Math.Max(this.trackBarPosition.Value, Math.Min(1000, Math.Max(0, (int)Math.Round(info.DownloadedRatio * 1000))));

			// Neighbours are re-read on every snapshot, so the buttons turn on or off as the track
			// list changes.
			this.previous = info.Audio.GetPrevious();
			this.next = info.Audio.GetNext();

			this.imageButtonPrevious.IsEnabled = (this.previous != null);
			this.imageButtonNext.IsEnabled = (this.next != null);

			// Clamp the elapsed time to 0..Length so that both labels stay non-negative and add up
			// to the length.
			elapsed = info.Position;
			// Example: Position -0.3 s shows 00:00 elapsed. Position 250 s with Length 240 s shows
			// 04:00 elapsed and 00:00 remaining.
			if (elapsed < TimeSpan.Zero)
			{
				elapsed = TimeSpan.Zero;
			}
			else if (elapsed > info.Length)
			{
				elapsed = info.Length;
			}

			remaining = info.Length - elapsed;
			// Reached only when Length itself is negative; the right label then shows 00:00.
			if (remaining < TimeSpan.Zero)
			{
				remaining = TimeSpan.Zero;
			}
			this.labelTimeLeft.Text = FormatTime(elapsed);
			this.labelTimeRight.Text = FormatTime(remaining);
		}

		private static string FormatTime(TimeSpan time)
		{
			// Rounds to whole seconds, e.g. 125.6 s gives 126, shown as 02:06. Minutes are not
			// wrapped into hours.
			int seconds = Math.Max(0, (int)Math.Round(time.TotalSeconds));

			// Example: 3725 s gives 62 minutes and 5 seconds, shown as 62:05.
			int minutes = seconds / 60;
			seconds = seconds % 60;

			return StringUtil.TwoDigits(minutes) + ":" + StringUtil.TwoDigits(seconds);
		}

		/// <summary>
		/// components is disposed only on an explicit Dispose call. The base call then disposes the
		/// child controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets the ranges the rest of the class depends on: the position bar runs 0..1000 and the
		/// volume bar 0..100. It also wires the speaker icon's Click to pictureBoxVolume_Click.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelTitle = new System.Windows.Forms.Label();
			this.pictureBoxVolume = new System.Windows.Forms.PictureBox();
			this.labelTimeLeft = new System.Windows.Forms.Label();
			this.labelTimeRight = new System.Windows.Forms.Label();
			this.trackBarVolume = new NntpApp.controls.XTrackBar();
			this.trackBarPosition = new NntpApp.controls.XTrackBar();
			this.imageButtonStop = new NntpApp.controls.ImageButton();
			this.imageButtonPause = new NntpApp.controls.ImageButton();
			this.imageButtonPlay = new NntpApp.controls.ImageButton();
			this.panelSeperatorControl = new NntpApp.controls.PanelSeperatorControl();
			this.imageButtonNext = new NntpApp.controls.ImageButton();
			this.imageButtonPrevious = new NntpApp.controls.ImageButton();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxVolume)).BeginInit();
			this.SuspendLayout();
			// 
			// labelTitle
			// 
			this.labelTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.labelTitle.BackColor = System.Drawing.Color.Transparent;
			this.labelTitle.Location = new System.Drawing.Point(19, 19);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(849, 23);
			this.labelTitle.TabIndex = 1;
			this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pictureBoxVolume
			// 
			this.pictureBoxVolume.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pictureBoxVolume.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxVolume.Location = new System.Drawing.Point(742, 52);
			this.pictureBoxVolume.Name = "pictureBoxVolume";
			this.pictureBoxVolume.Size = new System.Drawing.Size(16, 16);
			this.pictureBoxVolume.TabIndex = 4;
			this.pictureBoxVolume.TabStop = false;
			this.pictureBoxVolume.Click += new System.EventHandler(this.pictureBoxVolume_Click);
			// 
			// labelTimeLeft
			// 
			this.labelTimeLeft.BackColor = System.Drawing.Color.Transparent;
			this.labelTimeLeft.Location = new System.Drawing.Point(136, 54);
			this.labelTimeLeft.Name = "labelTimeLeft";
			this.labelTimeLeft.Size = new System.Drawing.Size(42, 13);
			this.labelTimeLeft.TabIndex = 5;
			this.labelTimeLeft.Text = "0:00";
			this.labelTimeLeft.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelTimeRight
			// 
			this.labelTimeRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labelTimeRight.BackColor = System.Drawing.Color.Transparent;
			this.labelTimeRight.Location = new System.Drawing.Point(679, 54);
			this.labelTimeRight.Name = "labelTimeRight";
			this.labelTimeRight.Size = new System.Drawing.Size(43, 13);
			this.labelTimeRight.TabIndex = 6;
			this.labelTimeRight.Text = "0:00";
			// 
			// trackBarVolume
			// 
			this.trackBarVolume.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.trackBarVolume.AvailableValue = 100;
			this.trackBarVolume.BackColor = System.Drawing.Color.Transparent;
			this.trackBarVolume.Cursor = System.Windows.Forms.Cursors.Hand;
			this.trackBarVolume.Location = new System.Drawing.Point(762, 49);
			this.trackBarVolume.Maximum = 100;
			this.trackBarVolume.Minimum = 0;
			this.trackBarVolume.Name = "trackBarVolume";
			this.trackBarVolume.Size = new System.Drawing.Size(104, 24);
			this.trackBarVolume.TabIndex = 11;
			this.trackBarVolume.Value = 0;
			// 
			// trackBarPosition
			// 
			this.trackBarPosition.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.trackBarPosition.AvailableValue = 0;
			this.trackBarPosition.BackColor = System.Drawing.Color.Transparent;
			this.trackBarPosition.Cursor = System.Windows.Forms.Cursors.Hand;
			this.trackBarPosition.Location = new System.Drawing.Point(180, 49);
			this.trackBarPosition.Maximum = 1000;
			this.trackBarPosition.Minimum = 0;
			this.trackBarPosition.Name = "trackBarPosition";
			this.trackBarPosition.Size = new System.Drawing.Size(497, 24);
			this.trackBarPosition.TabIndex = 10;
			this.trackBarPosition.Value = 0;
			// 
			// imageButtonStop
			// 
			this.imageButtonStop.BackColor = System.Drawing.Color.Transparent;
			this.imageButtonStop.IsActive = false;
			this.imageButtonStop.IsEnabled = true;
			this.imageButtonStop.Location = new System.Drawing.Point(59, 52);
			this.imageButtonStop.Name = "imageButtonStop";
			this.imageButtonStop.Size = new System.Drawing.Size(20, 20);
			this.imageButtonStop.TabIndex = 9;
			// 
			// imageButtonPause
			// 
			this.imageButtonPause.BackColor = System.Drawing.Color.Transparent;
			this.imageButtonPause.IsActive = false;
			this.imageButtonPause.IsEnabled = true;
			this.imageButtonPause.Location = new System.Drawing.Point(39, 52);
			this.imageButtonPause.Name = "imageButtonPause";
			this.imageButtonPause.Size = new System.Drawing.Size(20, 20);
			this.imageButtonPause.TabIndex = 8;
			// 
			// imageButtonPlay
			// 
			this.imageButtonPlay.BackColor = System.Drawing.Color.Transparent;
			this.imageButtonPlay.IsActive = false;
			this.imageButtonPlay.IsEnabled = true;
			this.imageButtonPlay.Location = new System.Drawing.Point(19, 52);
			this.imageButtonPlay.Name = "imageButtonPlay";
			this.imageButtonPlay.Size = new System.Drawing.Size(20, 20);
			this.imageButtonPlay.TabIndex = 7;
			// 
			// panelSeperatorControl
			// 
			this.panelSeperatorControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.panelSeperatorControl.BackColor = System.Drawing.SystemColors.Control;
			this.panelSeperatorControl.DoPaint = true;
			this.panelSeperatorControl.Location = new System.Drawing.Point(0, 0);
			this.panelSeperatorControl.Name = "panelSeperatorControl";
			this.panelSeperatorControl.Size = new System.Drawing.Size(884, 12);
			this.panelSeperatorControl.TabIndex = 0;
			// 
			// imageButtonNext
			// 
			this.imageButtonNext.BackColor = System.Drawing.Color.Transparent;
			this.imageButtonNext.IsActive = false;
			this.imageButtonNext.IsEnabled = true;
			this.imageButtonNext.Location = new System.Drawing.Point(108, 52);
			this.imageButtonNext.Name = "imageButtonNext";
			this.imageButtonNext.Size = new System.Drawing.Size(20, 20);
			this.imageButtonNext.TabIndex = 13;
			// 
			// imageButtonPrevious
			// 
			this.imageButtonPrevious.BackColor = System.Drawing.Color.Transparent;
			this.imageButtonPrevious.IsActive = false;
			this.imageButtonPrevious.IsEnabled = true;
			this.imageButtonPrevious.Location = new System.Drawing.Point(88, 52);
			this.imageButtonPrevious.Name = "imageButtonPrevious";
			this.imageButtonPrevious.Size = new System.Drawing.Size(20, 20);
			this.imageButtonPrevious.TabIndex = 12;
			// 
			// AudioPlayerControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.Controls.Add(this.labelTimeRight);
			this.Controls.Add(this.trackBarVolume);
			this.Controls.Add(this.trackBarPosition);
			this.Controls.Add(this.imageButtonStop);
			this.Controls.Add(this.imageButtonPause);
			this.Controls.Add(this.imageButtonPlay);
			this.Controls.Add(this.labelTimeLeft);
			this.Controls.Add(this.pictureBoxVolume);
			this.Controls.Add(this.panelSeperatorControl);
			this.Controls.Add(this.labelTitle);
			this.Controls.Add(this.imageButtonNext);
			this.Controls.Add(this.imageButtonPrevious);
			this.Name = "AudioPlayerControl";
			this.Size = new System.Drawing.Size(884, 94);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxVolume)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
