/*
 * Posts a form as a coroutine, waits for the reply and turns each outcome into a ServerResponse. A
 * transport error or an empty body becomes a local code with a French message, and any other body
 * is parsed as JSON. The result goes to the ServerResponded listeners; the coroutine itself
 * returns nothing to its caller.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Model
{
    /// <summary>
    /// Posts the forms of the login and options screens and raises ServerResponded with the answer.
    /// </summary>
    public class RemoteServer
    {
        public delegate void ServerResponseAction(ServerResponse response);
        public event ServerResponseAction ServerResponded;

        public IEnumerator SendFormCoroutine(string url, WWWForm form)
        {
            Debug.Log("Send form request to " + url);

            var headers = form.headers;
            // Asks for JSON, because every non-empty body is parsed with CreateFromJson.
            headers["Accept"] = "application/json";

            var www = new WWW(url, form.data, headers);
            yield return www;

            ServerResponse response;
            if (www.error != null)
            {
                Debug.LogError(www.error);
                response = new ServerResponse { code = ServerResponseCode.SendingDataError, message = "Impossible de joindre le serveur, réessaie plus tard" };
            }
            else if (www.text == string.Empty)
            {
                Debug.LogError("Null response from server");
                response = new ServerResponse { code = ServerResponseCode.NullResponse, message = "Le serveur n'a pas répondu, réessaie plus tard" };
            }
            else
            {
                Debug.Log("Response : " + www.text);
                response = ServerResponse.CreateFromJson(www.text);
            }
            // The request is disposed before the event is raised, so listeners receive only the
            // parsed response and never the request object.
            www.Dispose();

            if (ServerResponded != null)
                ServerResponded(response);
        }
    }
}
