/*
 * Checks on a background thread whether the configured server can be reached and broadcasts the
 * result. The static instance listens for "URLUpdated" messages and restarts polling through
 * StartChecking each time one arrives. StartChecking reads the "lm_url" preference and starts a
 * thread that calls CheckConnectivity every 5 seconds. Each check reads the URL again, probes it,
 * stores the outcome in CanReach and sends it as a "ConnectionStatus" message.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using Plugin.Connectivity;
using LineMinderPhoneApp.ViewModels;
using Xamarin.Forms;

namespace LineMinderPhoneApp
{
    class Connectivity
    {
        static readonly Connectivity instance;
        string sUrl;
        /// <summary>
        /// Written by the probe continuation and read from other threads; false until the first
        /// probe finishes.
        /// </summary>
        public volatile bool CanReach = false;
        Thread CheckThread;


        static Connectivity()
        {
            instance = new Connectivity();
        }

        public Connectivity()
        {
            MessagingCenter.Subscribe<EditSourceViewModel>(this, "URLUpdated", (sender) =>
              {
                  this.StartChecking();
              }
              );


        }

        public static Connectivity Instance
        {
            get
            {
                return instance;
            }
        }





        public void StartChecking()
        {
            try
            {
                // Stops the previous polling thread before replacing it, so a restart does not
                // leave two loops running.
                if( CheckThread != null)
                {
                    CheckThread.Abort();
                }
                sUrl = Xamarin.Essentials.Preferences.Get("lm_url", "http://192.168.0.10");
                CheckThread = new Thread(ThreadLoop);
                CheckThread.Start(new Action(CheckConnectivity));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loops until the thread is aborted. The 5000 ms wait starts once the probe has begun,
        /// since the invoked method does not wait for the probe to finish.
        /// </summary>
        void ThreadLoop(object callback)
        {
            while (true)
            {
                ((Delegate)callback).DynamicInvoke(null);
                Thread.Sleep(5000);
            }
        }



        public void CheckConnectivity()
        {
            sUrl = Xamarin.Essentials.Preferences.Get("lm_url", "http://192.168.0.10");
            // Not awaited, so this returns as soon as the probe starts.
            TestConnectivity();
        }


        private async Task TestConnectivity()
        {
            // Probes port 80 with a 5000 ms timeout. Nothing awaits this task, so a probe that
            // throws counts here as not reachable.
            bool ret;
            try
            {
                ret = await CrossConnectivity.Current.IsRemoteReachable(sUrl, 80,5000);
            }
            catch (Exception)
            {
                ret = false;
            }
            CanReach = ret;
            MessagingCenter.Send<Connectivity,bool>(Instance, "ConnectionStatus", CanReach);
        }



    }
}
