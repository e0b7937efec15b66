/*
 * Shows a combo such as x2 on the object's Text, then destroys the object 0.6 seconds later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ComboAI : MonoBehaviour {

    public void setCombo(int combo) {
        GetComponent<Text>().text = "x" + combo;
        StartCoroutine(hide());
    }

    IEnumerator hide() {
        yield return new WaitForSeconds(0.6f);
        Destroy(gameObject);
    }
}
