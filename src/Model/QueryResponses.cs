/*
 * Generic wrappers for query results parsed from JSON with Unity's JsonUtility. The get response
 * carries typed rows and the set response carries an affected-row count and the last inserted id.
 * Both carry an error string.
 */
using UnityEngine;
using System;

namespace Assets.Scripts.Model
{
    [Serializable]
    public class QueryGetResponse<T>
    {
        public T[] rows;
        public string error;

        public static QueryGetResponse<T> CreateFromJson(string jsonString)
        {
            // T must be [Serializable] for rows to be filled; JSON keys with no matching field are
            // ignored.
            return JsonUtility.FromJson<QueryGetResponse<T>>(jsonString);
        }
    }

    [Serializable]
    public class QuerySetResponse
    {
        public int numRows;
        public string error;
        public int lastInsertId;

        public static QuerySetResponse CreateFromJson(string jsonString)
        {
            return JsonUtility.FromJson<QuerySetResponse>(jsonString);
        }
    }
}
