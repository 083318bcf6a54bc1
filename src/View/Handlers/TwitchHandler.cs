/*
 * Wires an extension API component and its authentication component, both of which the attribute
 * requires on the same GameObject. OnEnable caches the two components and subscribes
 * AuthenticateCallback to the static ExtensionAuth.OnComplete event. The private StartAuth,
 * UpdateSettings and DisconnectAuth methods pass appID to those components or call straight
 * through to them.
 */
using Devolver.ExtensionsAPI;
using Devolver.ExtensionsAuth;
using UnityEngine;
using Utils;

namespace View.Handlers
{
    [RequireComponent(typeof(ExtensionAPI), typeof(ExtensionAuth))]
    public class TwitchHandler : MonoSingleton<TwitchHandler>
    {
        [SerializeField] private string appID;
        
        ExtensionAPI _extensionAPI = null;
        ExtensionAuth _extensionAuth = null;

        public void OnEnable()
        {
            _extensionAPI  = GetComponent<ExtensionAPI>();
            _extensionAuth = GetComponent<ExtensionAuth>();
            
            // OnComplete is static, so the subscription is made on the type rather than on the
            // cached instance, and it is added again on each enable.
            ExtensionAuth.OnComplete += AuthenticateCallback;
            Debug.Log("Twitch test");
        }

        private void StartAuth()
        {
            _extensionAuth.StartAuth(appID);
        }

        private void UpdateSettings()
        {
            _extensionAPI.UpdateSettings(appID, new { settings = "terra nil test woooo" });
        }
        
        private void DisconnectAuth()
        {
            _extensionAuth.DisconnectAuth();
        }

        /// <summary>
        /// Logs the username first. On error it logs the message and returns, and otherwise it logs
        /// a success line.
        /// </summary>
        private void AuthenticateCallback(Response response)
        {
            Debug.Log(response.username);
            if (response.error)
            {
                Debug.Log(response.message);
                return;
            }
            Debug.Log("Woo");
        }
    }
}
