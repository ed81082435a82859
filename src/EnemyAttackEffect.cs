/*
 * Plays an enemy's attack. EnemyAttack plays the blow sound and runs hitEffect to completion. It
 * then bounces Trinary from scale 1.1 back to 1.0 with an elastic ease over 0.3 / SpeedRatio
 * seconds (0.15 s at ratio 2) and plays the damage sound. hitEffect loads the prefab named by the
 * enemy's Hiteffect, shows it on FrontCanvas at the option's SE volume, and destroys it 1.5 s
 * later.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class EnemyAttackEffect : MonoBehaviour {
	//============================================
	public Transform Trinary;
	public Transform TrinaryDamage;
  Entity.Option option = MyApplication.Instance.GetOptionData();

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	}

  private IEnumerator hitEffect(Belririx.Masterdata.Battle.Enemy enemy)
  {
    string effectname = enemy.Hiteffect;
    var fobj = GameObject.Find("FrontEffectsLayer");
    GameObject ef = null;
    bool done = false;
    yield return AssetLoader.DownloadOperation<GameObject>("Battle/BattleEffect/Prefab/"+effectname, (ins) =>
    {
        if (ins == null)
        {
            Debug.LogError("Battle/BattleEffect/Prefab/" + effectname + " のロードに失敗しました");
        }
        else
        {
            ef = Object.Instantiate(ins) as GameObject;
            ef.transform.SetParent(fobj.transform.FindChild("FrontCanvas"));
            var aus = ef.transform.GetComponent<AudioSource>();
            if (aus != null)
            {
              aus.volume = option.SeVolume;
            }
            ef.gameObject.SetActive(true);
        }
        done = true;
    });

    // Waits until the load callback has run, whether or not it succeeded; on failure ef stays
    // null.
    while (!done)
    {
        yield return null;
    }
    yield return new WaitForSeconds(1.5f);
    Object.DestroyObject(ef);
    yield break;
  }

  public IEnumerator EnemyAttack(Battle3SceneBehaviour battle3, int damage, Belririx.Masterdata.Battle.Enemy enemy)
	{
		battle3.PlaySe("32_SE_Brow_A", true);
    yield return this.hitEffect(enemy);
    var easingTrinary = new Shand.Easing();

		easingTrinary.Start(Shand.EasingPattern.ElasticOut, 0.3f / battle3.SpeedRatio, 1.1f, 1.0f);

		while(!easingTrinary.Ended)
		{
			var progress = easingTrinary.UpdateValue(Time.deltaTime);
			float sc = progress;

			this.Trinary.localScale = new Vector3(sc, sc, 1f);
			yield return null;
		}
		battle3.PlaySe("30_SE_Damage01", true);
		yield break;

	}

}
