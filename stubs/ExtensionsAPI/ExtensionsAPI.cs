// Stand-in for the publisher's extension and sign-in API (Devolver.ExtensionsAPI / ExtensionsAuth): no account service here, so sign-in always ends signed out.
using System;
using UnityEngine;

namespace Devolver.ExtensionsAuth
{
    /// <summary>The result of a sign-in attempt.</summary>
    public class Response
    {
        public bool error;
        public string message;
        public string username;
    }

    public class ExtensionAuth : MonoBehaviour
    {
        /// <summary>Raised when a sign-in attempt ends.</summary>
        public static event Action<Response> OnComplete;

        /// <summary>The service cannot be reached: the attempt ends at once, signed out.</summary>
        public void StartAuth(string appID)
        {
            OnComplete?.Invoke(new Response { error = true, message = "Sign-in service unavailable; signed out." });
        }

        public void DisconnectAuth() { }
    }
}

namespace Devolver.ExtensionsAPI
{
    public class ExtensionAPI : MonoBehaviour
    {
        /// <summary>Not signed in: the settings are not sent anywhere.</summary>
        public void UpdateSettings(string appID, object settings) { }
    }
}
