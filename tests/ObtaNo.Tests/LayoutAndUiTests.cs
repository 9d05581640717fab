/*
 * Checks the XML control layouts the host sends to a phone, and the host's own on-screen UI, both
 * on the shared Host fixture. Layout checks read the phone stub's received lines through NextXml,
 * starting from a mark, so each step sees only XML sent after its command. UI checks read the last
 * frame's draws and click at coordinates taken from them. Each test loads its own scene.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ObtaNo.Devices;
using Phone;
using UnityEngine;
using Xunit;

namespace ObtaNo.Tests
{
	/// <summary>
	/// Control layouts on the phone, and the host's own UI.
	/// </summary>
	[Collection("host")]
	public class LayoutAndUiTests
	{
		private Host host;

		public LayoutAndUiTests(Host host)
		{
			this.host = host;
		}

		/// <summary>
		/// Waits up to 3 s for a line starting with "xml " at or after index mark. It then searches
		/// again and returns that line, or null if none came.
		/// </summary>
		string NextXml(PhoneStub phone, int mark)
		{
			host.RunUntil(() => phone.Lines.FindIndex(mark, l => l.StartsWith("xml ")) >= 0, 3000);
			int index = phone.Lines.FindIndex(mark, l => l.StartsWith("xml "));
			return index < 0 ? null : phone.Lines[index];
		}

		[Fact]
		public void ControlsSceneSendsItsLayoutThenOnlyWhatChanged()
		{
			host.Load("controls");
			PhoneStub phone = host.Join("Tester");
			// The first XML is the full testXML layout. Later changes arrive as updateXML.
			string layout = NextXml(phone, 0);
			Assert.StartsWith("xml testXML: <controls>", layout);
			Assert.Contains("name=\"Jump\"", layout);
			Assert.Contains("handler=\"onJump\"", layout);
			Assert.Contains("Layout created for device", EngineDriver.Log);

			int mark = phone.Mark();
			// Pressing Jump yields two updates, the down state and then the up state. The second
			// is found by searching past the first.
			phone.Command("press Jump");
			string down = NextXml(phone, mark);
			string up = NextXml(phone, phone.Lines.IndexOf(down) + 1);
			Assert.Contains("image=\"tex2\"", down);
			Assert.Contains("text=\"down!\"", down);
			Assert.Contains("image=\"tex1\"", up);
			Assert.Contains("text=\"up!\"", up);
			// The up update carries only what changed, so the untouched Accel control is absent.
			Assert.DoesNotContain("Accel", up);

			mark = phone.Mark();
			phone.Command("press Accel");
			// Pressing Accel sends an update that hides Jump.
			string hidden = NextXml(phone, mark);
			Assert.StartsWith("xml updateXML: <update>", hidden);
			Assert.Contains("name=\"Jump\"", hidden);
			Assert.Contains("hidden=\"true\"", hidden);

			mark = phone.Mark();
			// With nothing changed, an explicit update sends no XML within the 3 s wait.
			host.Connection.UpdateControlScheme(host.DeviceOf(phone));
			Assert.Null(NextXml(phone, mark));
			host.Leave(phone);
		}

		[Fact]
		public void CardsAreShuffledInEachLayoutAndOnShuffle()
		{
			host.Load("cards");
			PhoneStub phone = host.Join("Tester");
			string layout = NextXml(phone, 0);
			// All five cards carry a card image in the first layout.
			Assert.Equal(5, Regex.Matches(layout, "name=\"Card[1-5]\"[^>]*image=\"card[1-5]\"").Count);

			// Cards marked with another image, so a shuffle that deals the same faces again still shows.
			BMControlLayout dealt = BMControlScheme.Instance.GetLayoutForDevice(host.DeviceOf(phone));
			for (int i = 1; i <= 5; i++)
			{
				dealt.GetDisplayObject("Card" + i).UpImage = dealt.GetDisplayObject("Shuffle").UpImage;
			}
			int mark = phone.Mark();
			host.Connection.UpdateControlScheme(host.DeviceOf(phone));
			// The update sends the overwritten faces, so the Shuffle press below must turn them
			// back into card images.
			Assert.Contains("image=\"shuffleButton\"", NextXml(phone, mark));
			mark = phone.Mark();
			phone.Command("press Shuffle");
			string shuffled = NextXml(phone, mark);
			Assert.StartsWith("xml updateXML: <update>", shuffled);
			// The shuffle arrives as an update that deals all five card images again.
			Assert.Equal(5, Regex.Matches(shuffled, "name=\"Card[1-5]\"[^>]*image=\"card[1-5]\"").Count);

			mark = phone.Mark();
			phone.Command("press Accel");
			Assert.Contains("hidden=\"true\"", NextXml(phone, mark));
			host.Leave(phone);
		}

		/// <summary>
		/// Given null, it picks drawn text starting with "note", which is the notifications below.
		/// Otherwise it picks draws with that texture.
		/// </summary>
		List<DrawnItem> Drawn(string texture)
		{
			return new List<DrawnItem>(EngineDriver.LastFrameDraws).FindAll(d => texture == null ? d.Text != null && d.Text.StartsWith("note ") : d.Texture == texture);
		}

		[Fact]
		public void LogoInfoBoxErrorBoxNotificationsAndLogWindow()
		{
			host.Load("sdk");
			// Clicks the logo corner to open the info box, then waits until the box background is
			// fully opaque.
			EngineDriver.Click(20, 720);
			Assert.True(host.RunUntil(() => Drawn("infoBackground").Count == 1 && Drawn("infoBackground")[0].Color.a == 1, 3000));
			DrawnItem box = Drawn("infoBackground")[0];
			// Clicks at offsets inside the box: (100, 360) hits the get-app link, which is logged
			// as an OpenURL call, and (20, 25) closes the box.
			EngineDriver.Click(box.Rect.x + 100, box.Rect.y + 360);
			EngineDriver.RunFrame();
			Assert.Contains("Application.OpenURL: http://www.controller-app.example/getApp", EngineDriver.Log);
			EngineDriver.Click(box.Rect.x + 20, box.Rect.y + 25);
			EngineDriver.RunFrames(2);
			Assert.Empty(Drawn("infoBackground"));

			// Two errors are queued and only the first is drawn. Closing it with its top-right
			// button hides it and clears the fatal flag set just before.
			BMErrorBox.ShowError("first");
			BMErrorBox.ShowError("second");
			host.Connection.hasFatalError = true;
			Assert.True(host.RunUntil(() => host.Drawn("first"), 3000));
			Assert.False(host.Drawn("second"));
			DrawnItem error = Drawn("errorBackground")[0];
			EngineDriver.Click(error.Rect.x + error.Rect.width - 60, error.Rect.y + 35);
			EngineDriver.RunFrames(2);
			Assert.False(host.Drawn("first"));
			Assert.False(host.Connection.hasFatalError);

			// Runs 540 frames before showing the new notifications, so the count below covers only
			// these ten.
			EngineDriver.RunFrames(60 * 9);
			BMNotification.Show("note error", BMNotificationType.ERROR);
			for (int i = 0; i < 9; i++)
			{
				BMNotification.Show("note " + i);
			}
			EngineDriver.RunFrames(2);
			List<DrawnItem> notes = Drawn(null);
			// Of the ten shown, eight are drawn at once, each at its own height.
			Assert.Equal(8, notes.Count);
			Assert.Equal(8, new HashSet<float>(notes.ConvertAll(n => n.Rect.y)).Count);
			// After 360 frames only the error notification remains, and 240 more frames remove it
			// too.
			EngineDriver.RunFrames(60 * 6);
			Assert.Equal(new[] { "note error" }, Drawn(null).ConvertAll(n => n.Text));
			EngineDriver.RunFrames(60 * 4);
			Assert.Empty(Drawn(null));

			// Turning on the log window draws the log, including the setup line.
			host.Connection.showLog = true;
			EngineDriver.RunFrame();
			Assert.True(host.Drawn("Setting up ObtaNo"));
			host.Connection.showLog = false;
		}
	}
}
