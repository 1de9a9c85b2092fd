// The host's part, and no more: what the Unity player does when the game starts. It creates the
// boot scene's persistent objects, loads the first scene and runs the player loop in real time.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Garberex.Start
{
    public static class Boot
    {
        /// <summary>The objects the boot scene holds, then the first scene.</summary>
        public static void StartGame()
        {
            PlayerLoop.RegisterScene("MitamaScene", typeof(Garberex.Scene.MitamaTopScene));
            Type[] bootObjects = {
                typeof(Garberex.Scene.SceneLoader), typeof(Garberex.Audio.AudioManager),
                typeof(Garberex.Tutorial.TutorialManager), typeof(Garberex.Textures.TextureManager),
                typeof(AssetBundleManager), typeof(Master.MasterManager),
                typeof(Garberex.Connection.ServerConnectionManager), typeof(Garberex.Scene.PaymentLimitManager),
            };
            foreach (Type type in bootObjects)
            {
                UnityEngine.Object.DontDestroyOnLoad(PlayerLoop.CreateSceneObject(type.Name, type));
            }
            SceneManager.LoadScene("GarberexScene");
        }

        public static void Main()
        {
            StartGame();
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            while (true)
            {
                double now = clock.Elapsed.TotalSeconds;
                PlayerLoop.Step((float)(now - last));
                last = now;
                Thread.Sleep(16);
            }
        }
    }
}
