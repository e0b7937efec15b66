/*
 * Loads the gameplay asset bundle from the streaming assets folder as soon as the component wakes.
 */
using System.IO;
using UnityEngine;

public class AssetManager : MonoBehaviour {

    public AssetBundle assetBundle;

    void Awake () {
        assetBundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, "gameplay"));
    }
}
