/*
 * Puts a loading progress value on this object's Slider.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingManager : MonoBehaviour {

    public void setProgress(float value) {
        GetComponent<Slider>().value = value;
    }
}
