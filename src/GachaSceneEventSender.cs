/*
 * Lets animation events play sound effects from child AudioSource objects. These start deactivated
 * and are played by activating them, either the next one in order or one looked up by name.
 */
using UnityEngine;
using System.Linq;
public class GachaSceneEventSender : MonoBehaviour
{
    private int index;
    private GameObject[] sounds;

    void Awake()
    {
        this.sounds =
        (
           from x in this.GetComponentsInChildren<AudioSource>()
             select x.gameObject
        ).ToArray();

        foreach (var item in this.sounds)
        {
            item.SetActive(false);
        }
    }
    public void PlaySE(string file)
    {
        if (string.IsNullOrEmpty(file))
        {
            this.sounds[this.index++].SetActive(true);
        }
        else
        {
            var sound = (
                from x in this.sounds
                where x.name == file
                select x
            ).FirstOrDefault();

            // Deactivating first makes an already active sound object go through activation again.
            sound.SetActive(false);
            sound.SetActive(true);
        }
    }
}
