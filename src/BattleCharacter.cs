/*
 * Wraps a Character object for the battle scene. Initialize creates it and gives it a one-entry
 * position table and a single anchor transform. LoadCharacter then loads a model by id and waits
 * for it to finish, while Update drives the character each frame. Initialize must run before
 * LoadCharacter, and LoadCharacter must finish before SetMotion or GetAnimator, which look the
 * model up by the stored id.
 */
using UnityEngine;
using System.Collections;
using BranoTo;
using System.Collections.Generic;
using System;
using Util.Extension;

public class BattleCharacter : MonoBehaviour
{
	private Dictionary<string, Camera> camDic = new Dictionary<string, Camera>();
	
	/// <summary>
	/// 位置座標
	/// </summary>
	private Dictionary<string, Transform> positionDic = new Dictionary<string, Transform>();
	
	private List<PositionSettingParam> BucTable;
	
	private Character Character;
	
	private string currentCid;
	
	void Start()
	{
	
	}
	
	// Update is called once per frame
	void Update()
	{
	    if (Character!=null)
	    {
	        Character.Update(camDic, false);
	    }
	}
	
    public void Initialize(BaseScene basescene,Transform pos)
    {
        Character = new Character();
        Character.LoadPoseFaceTable();
        {
		    // One position entry named C1 at the origin with no rotation, filed under key A; the
		    // same C1 name is passed to Load.
		    BucTable = new List<PositionSettingParam>()
		    {
			    new PositionSettingParam() { Name = "C1", Position = Vector3.zero, Rotate = Vector3.zero }
		    };
		
		    var buctable = new Dictionary<string, List<PositionSettingParam>>()
		    {
			    { "A", BucTable },
		    };
		
		    Character.positionCommand.SetBucTable(buctable);
	    }
	
		// Dictionary.Add throws on a repeated key, so Initialize can run only once per instance.
		positionDic.Add("pos_bc", pos);
    }

    public IEnumerator LoadCharacter(string cid, Action onEnd = null)
    {
	    currentCid = cid;
	    
	    var done = false;
	    
	    Character.Load(null, cid, "Battle3D", "C1", true, "Battle", positionDic,
	    	BaseScene.GetBaseScene().DownloadOperation,
		    o => UnityEngine.Object.Instantiate(o),
		    o => { UnityEngine.Object.Destroy(o); },
		    () => { done = true; });
		
		// Polls once per frame until Load's completion callback sets done, then runs the optional
		// onEnd.
		while (!done)
		{
			yield return null;
		}
		
		if(onEnd!=null)
		{
			onEnd();
		}
    }
    
    public void SetMotion(string motionName)
    {
        var animator = GetAnimator();
        animator.SetTrigger(motionName);
    }
    
    public Animator GetAnimator() {
	    var info = Character.castDicAll.CheckedAt(currentCid);
		return info.go.GetComponent<Animator>();
    }
}
