using System;
using System.Collections.Generic;
using System.Threading;
using ObtaNo.Devices;
using ObtaNo.Discovery;
using Phone;
using Registry;
using UnityEngine;
using Xunit;

namespace ObtaNo.Tests
{
	/// <summary>
	/// The one host of the test run: the player's scene in the engine stand-in, registered with the
	/// registry stand-in on 127.0.0.1. The SDK's singletons allow one host per process.
	/// </summary>
	public class Host : IDisposable
	{
		public RegistryServer Registry;
		public BMConnection Connection;
		public bool StoppedWithoutAppId;
		private List<PhoneStub> phones = new List<PhoneStub>();

		public Host()
		{
			Player.Scenes.AppId = "";
			Player.Scenes.Build("sdk");
			EngineDriver.RunFrames(3);
			StoppedWithoutAppId = EngineDriver.Log.Exists(l => l.Contains("No authentication data found")) && !EngineDriver.Log.Exists(l => l.Contains("Setting up ObtaNo"));
			EngineDriver.Reset();

			Registry = new RegistryServer(8088);
			Registry.Start();
			Player.Scenes.AppId = "example-app";
			Connection = Player.Scenes.Sdk();
			Assert.True(RunUntil(() => Registry.HostInSlot(1) != null));
		}

		/// <summary>
		/// Runs frames until the condition holds; false after the timeout.
		/// </summary>
		public bool RunUntil(Func<bool> condition, int timeoutMs = 8000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
			while (DateTime.Now < end)
			{
				EngineDriver.RunFrame();
				if (condition())
				{
					return true;
				}
				Thread.Sleep(2);
			}
			return false;
		}

		public void Frames(int milliseconds)
		{
			RunUntil(() => false, milliseconds);
		}

		/// <summary>
		/// A phone that has joined the host and been sent the ACK.
		/// </summary>
		public PhoneStub Join(string name, int capabilities = 0)
		{
			PhoneStub phone = new PhoneStub(name, null, 480, 320, capabilities);
			phones.Add(phone);
			phone.Start();
			Assert.True(RunUntil(() => phone.WaitFor("xml testXML", 0) && BMConnection.ControllerDevices.Exists(d => d.GetDeviceId() == phone.Id)));
			return phone;
		}

		public TouchDevice DeviceOf(PhoneStub phone)
		{
			return BMConnection.ControllerDevices.Find(d => d.GetDeviceId() == phone.Id);
		}

		/// <summary>
		/// The phone quits, and the host sees it go.
		/// </summary>
		public void Leave(PhoneStub phone)
		{
			phone.Command("quit");
			Assert.True(RunUntil(() => DeviceStore.GetInstance().GetDevice(phone.Id) == null));
		}

		public bool Drawn(string text)
		{
			return EngineDriver.LastFrameDraws.Count > 0 && EngineDriver.LastFrameText().Exists(t => t.Contains(text));
		}

		/// <summary>
		/// Loads a scene for the next test: the SDK object stays, the last scene's log lines go.
		/// </summary>
		public void Load(string scene)
		{
			EngineDriver.ClearLog();
			phones.ForEach(phone => phone.Dispose());
			phones.Clear();
			RunUntil(() => BMConnection.ControllerDevices.Count == 0, 3000);
			Connection.MessageHandler = null;
			EngineDriver.SceneBuilder = (index, level) => Player.Scenes.Build(scene);
			Application.LoadLevel(scene);
			EngineDriver.RunFrames(2);
		}

		public void Dispose()
		{
			phones.ForEach(phone => phone.Dispose());
			EngineDriver.Quit();
			Registry.Dispose();
		}
	}

	[CollectionDefinition("host")]
	public class HostCollection : ICollectionFixture<Host> {}
}
