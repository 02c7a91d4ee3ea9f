/*
 * Describes the JSON answer the way JsonUtility reads it: public fields named after the JSON keys,
 * with data as an array of key/value pairs that Data turns into a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Model
{
    [Serializable]
    public class ServerResponseData
    {
        public string key;
        public string value;
    }

    /// <summary>
    /// The answer of the form scripts, e.g. {"code": 0, "message": "...", "data": [{"key": "userId", "value": "1"}]}.
    /// </summary>
    [Serializable]
    public class ServerResponse
    {
        public ServerResponseCode code;
        public string message;
        public ServerResponseData[] data;

        public Dictionary<string, string> Data
        {
            // Rebuilt on every read. A missing array gives an empty dictionary, and a repeated key
            // makes ToDictionary throw.
            get { return (data ?? new ServerResponseData[0]).ToDictionary(item => item.key, item => item.value); }
        }

        public static ServerResponse CreateFromJson(string jsonString)
        {
            return JsonUtility.FromJson<ServerResponse>(jsonString);
        }
    }
}
