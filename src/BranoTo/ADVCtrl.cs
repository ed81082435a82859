/*
 * Adds an end command to the default command set and drives a phase counter. OnStart sets phase 1,
 * and the first update installs the command set. The end command marks the scenario finished and
 * moves to phases 100 and 101, which log once.
 */
using UnityEngine;
using System;
using BranoTo;

namespace BranoTo
{
	[Serializable]
	public class ADVCtrl : ADVCmds
	{
		int ph;

		/// <summary>
		/// Sets the cmd set.
		/// </summary>
		public void SetCmdSet()
		{
			string str = GetType().Name;
			// Rebuilding is skipped while curSet already holds this type's name, so the end entry
			// is added only once per change.
			if (curSet == str) {
				return;
			}
			curSet = GetType().Name;
			//

			// 標準セットで初期化
			SetDefaultCmdSet();

			//★ベースセットにないもの
			cmdDic.Add ("end", CmdFunc_End);
		}

		/// <summary>
		/// Run this instance.
		/// </summary>
		public void Run()
		{
			if (!ADVCore.HasInstance()) {
				//ここに来るのは遷移後のみ
				GameObject prefab = ADVCore.CreatePrefabInstance();

				ADVCore core = prefab.AddComponent<ADVCore>();
				core.Initialize(prefab.GetComponent<ADVConfig>());

			} else {
				SwitchScript();  
			}
		}

		protected override void OnStart()
		{
			ph = 1;
		}

		protected override void OnUpdate()
		{
			switch (ph) {
			case 1:
				SetCmdSet();
				ph = 10;
				break;
			case 100:
				++ph;
				break;
			case 101:
				Debug.Log ("----end----");
				++ph;
				break;
			}
		}

		bool CmdFunc_End()
		{
			OnEndScenario (true);
			// ADVCore's phase 30 treats a false waitFunc result as finished, so the next update
			// answers the callback and resumes.
			ADVCore.GetInstance ().waitFunc = () => false;
			ph = 100;
			return false;
		}

	}
}
