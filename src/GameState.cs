/*
 * Lists the top-level game states, from an initial Void onward.
 */
using Assets.Scripts.Model;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts
{
    public enum GameState
    {
        Void,
        Start,
        City,
        Game
    }
}
