/*
 * Runs the main battle loop of a Unity scene as a MonoBehaviour. It reads and writes game state
 * held in the static VelriNex.App object. Start parses server-bound settings and PlayerPrefs
 * counters. Each frame, Update recomputes production speed, then either damages the enemy and
 * drains friend HP or plays a clear or game-over sequence. Those sequences reward or rewind
 * progress, trigger ads and tracking, save the user, and tell the "MainView" child to refresh the
 * enemy through IRecieverMessage.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class GR : MonoBehaviour
{
    /// <summary>
    /// Set only at the end of Start, so Update does nothing until the interstitial tables have been
    /// parsed.
    /// </summary>
    private bool isGameRoot;
    private float timerClear = 0.0f;

    /// <summary>
    /// Holds inclusive floor bounds in pairs, so range i is floorRange[i*2]..floorRange[i*2+1]; an
    /// empty entry in the setting leaves its pair at 0..0.
    /// </summary>
    private int[] floorRange = null;
    private int[] floorCntMAX = null;	
    /// <summary>
    /// These are per-range clear counters, saved under "floor_cnt_i" so they survive restarts.
    /// floorCntMAX holds the clear count at which range i shows an interstitial.
    /// </summary>
    private int[] floorCnt = null;
    /// <summary>
    /// Static and never saved, so the loss count carries across scene reloads but resets when the
    /// app restarts.
    /// </summary>
    private static int loseRewardVideoCnt = 0;

    // Use this for initialization
    void Start()
    {
        // The setting is "|"-separated "low-high" pairs, e.g. "1-10|11-50" gives {1,10,11,50};
        // int.Parse throws on a malformed entry.
        var ranges = VelriNex.Server.GetBind("floor_interstitial_range").Split('|');
        floorRange = new int[ranges.Length*2];
        for(int i=0;i<ranges.Length;i++)
        {
            if(ranges[i]==string.Empty)
            {
                continue;
            }
            string[] bounds = ranges[i].Split('-');
            floorRange[i*2] = int.Parse(bounds[0]);
            floorRange[i*2+1] = int.Parse(bounds[1]);
        }

        // The counts line up by index with the ranges above, e.g. "3|5" shows an ad every 3 clears
        // on floors 1-10 and every 5 clears on floors 11-50.
        ranges = VelriNex.Server.GetBind("floor_interstitial_cnt").Split('|');
        floorCnt = new int[ranges.Length];
        floorCntMAX = new int[ranges.Length];
        for(int i=0;i<ranges.Length;i++)
        {
            if(ranges[i]==string.Empty)
            {
                continue;
            }
            floorCntMAX[i] = int.Parse(ranges[i]);
            if(PlayerPrefs.HasKey("floor_cnt_"+i))
            {
                floorCnt[i] = PlayerPrefs.GetInt("floor_cnt_"+i);
            }else{
                floorCnt[i] = 0;
            }
        }

        ExecuteEvents.Execute<IRecieverMessage>(transform.FindDeep("MainView"), null, (recieveTarget, y) => recieveTarget.OnRecieve("OnUpdateEnemy", this.gameObject, string.Empty));
        isGameRoot = true;
        // Tutorial step 1 is shown only once, because progress is raised to 1 before the view is
        // requested.
        if(!PlayerPrefs.HasKey("tutorial_progress") || PlayerPrefs.GetInt("tutorial_progress")<1){
            PlayerPrefs.SetInt("tutorial_progress",1);
            ExecuteEvents.Execute<IRecieverMessage>(gameObject, null, (recieveTarget, y) => recieveTarget.OnRecieve("OnTutorialView", this.gameObject, "1"));
        }
    }

    // Update is called once per frame
    private int goldEffectMax = 2;
    /// <summary>
    /// Pool that supplies the coin effects spawned during the clear sequence.
    /// </summary>
    public UtilPrefabPool Effect_Gold;
    /// <summary>
    /// Marks that the current clear sequence has already chosen its effect count, so the count is
    /// drawn only once per clear.
    /// </summary>
    private bool isGoldEffect;
    private int goldEffectCnt;
	void Update ()
    {
        if(!isGameRoot){ return; }
        UpdateProdSpeed();
        UpdateBoost();

        // Touch stays enabled unless a clear or game-over sequence is running; a clear takes
        // precedence over a game-over in the same frame.
        VelriNex.App.isTouchAble = true; 
        if(VelriNex.App.isClearAnim)
        {
            VelriNex.App.isTouchAble = false;
            ClearAnimation();
        }else if(VelriNex.App.isGameOverAnim){
            VelriNex.App.isTouchAble = false;
            GameOverAnimation();
        }else{
            UpdateEnemyHP();
            UpdateFriendHP();        
        }
	}

    private void GameOverAnimation()
    {
        // Friend HP is reset from the "boss_timer" setting, with 30 as the fallback when it does
        // not parse.
        if(!double.TryParse(VelriNex.Server.GetBind("boss_timer"), out VelriNex.App.FriendMAXHP))
        {
            VelriNex.App.FriendMAXHP = 30;
        }
        VelriNex.App.friendHP = VelriNex.App.FriendMAXHP;

        timerClear = 0.0f;
        VelriNex.App.isCoinGetAnim = false;
        VelriNex.App.isClearAnim = false;
        VelriNex.App.isEffectAnim = false;
        
        loseRewardVideoCnt++;
        int loseCntMax = 0;
        int.TryParse(VelriNex.Server.GetBind("lose_rewardvideo_cnt"), out loseCntMax);
        Debug.Log("lose rewardvideo cnt:"+loseRewardVideoCnt+"/"+loseCntMax);
        // With loseCntMax 3, the third loss shows a reward video and restarts the count; 0 or an
        // unparsable value disables this.
        if(loseCntMax > 0 && loseRewardVideoCnt >= loseCntMax)
        {  
            loseRewardVideoCnt = 0;
            AdManager.ins.ShowRewardVideo();
        }

        long warpFloor = 0L;
        // TryParse leaves 0 on failure, so without the setting the warp branch runs only when
        // floor equals 0.
        long.TryParse(VelriNex.Server.GetBind("debug_warp_at_floor"),out warpFloor);
        Debug.Log("floor:"+VelriNex.App.floor+"/debug_warp_at_floor:"+VelriNex.Server.GetBind("debug_warp_at_floor"));

        if(VelriNex.App.floor == warpFloor)
        {
            Debug.Log("** DebugPoint ** floor:"+VelriNex.App.floor);
            UserDataManager.instance.UserToApp();

            long.TryParse(VelriNex.Server.GetBind("debug_warp_goto_floor"),out VelriNex.App.floor);
            VelriNex.App.stage = 1;
            // loopcnt is recomputed from the target floor using stagedata rows minus one as floors
            // per loop.
            VelriNex.App.loopcnt = (int)(VelriNex.App.floor / (VelriNex.App.stagedata.GetLength(0)-1));
            double.TryParse(VelriNex.Server.GetBind("debug_warp_getE"),out VelriNex.App.prod);

            UserDataManager.instance.AppToUser();
            Debug.Log("** /DebugPoint **");
        }else if(VelriNex.App.loopcnt > 0)
        {
            VelriNex.App.loopcnt--;
            VelriNex.App.stage = 1;
            // This rewinds to the first floor of the previous loop. With 11 stagedata rows (10
            // floors per loop) and floor 25: (24/10)*10 = 20, then 20-10+1 = 11.
            VelriNex.App.floor = (VelriNex.App.floor-1) / (VelriNex.App.stagedata.GetLength(0)-1)*(VelriNex.App.stagedata.GetLength(0)-1) - (VelriNex.App.stagedata.GetLength(0)-1) + 1L;
        }else{
            VelriNex.App.stage = 1;
            VelriNex.App.floor = 1L;
        }
        
        VelriNex.App.isGameOverAnim = false;
        VelriNex.App.isRetryStageAnim = false;

        // The floor data must be reloaded before copying to the user and saving, so the new enemy
        // matches the rewound floor.
        VelriNex.App.LoadFloorData();
        UserDataManager.instance.AppToUser();

        VelriNex.User.Save ();
        ExecuteEvents.Execute<IRecieverMessage>(transform.FindDeep("MainView"), null, (recieveTarget, y) => recieveTarget.OnRecieve("OnUpdateEnemy", this.gameObject, string.Empty));
    }
    
 

    private void ClearAnimation()
    {
        if(!isGoldEffect)
        {
            isGoldEffect = true;
            goldEffectCnt = 0;
            // Random.Range on ints excludes the upper bound, giving 5 or 6 coin effects after an
            // evolved enemy and 1 or 2 otherwise.
            if(VelriNex.App.enemyEvo >= 1)
            {
                goldEffectMax = UnityEngine.Random.Range(5,7);
            }else{
                goldEffectMax = UnityEngine.Random.Range(1,3);
            }
        }
        // One pooled effect is spawned per frame until the chosen count is reached.
        if(goldEffectCnt < goldEffectMax)
        {
            var go = Effect_Gold.GetInstance();
            go.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
            goldEffectCnt++;
        }
        
        timerClear += Time.deltaTime;
        // The reward and floor advance happen only after more than one second of accumulated frame
        // time; every earlier frame only plays effects.
        if(timerClear > 1.0f )
        {
            isGoldEffect = false;

            VelriNex.App.AddProd(VelriNex.App.enemyGold);
            if(!double.TryParse(VelriNex.Server.GetBind("boss_timer"), out VelriNex.App.FriendMAXHP))
            {
                VelriNex.App.FriendMAXHP = 30;
            }
            VelriNex.App.friendHP = VelriNex.App.FriendMAXHP;
            timerClear = 0.0f;

            VelriNex.App.isCoinGetAnim = false;
            VelriNex.App.isClearAnim = false;
            VelriNex.App.isEffectAnim = false;

            //「チュートリアルで敵を倒す」0～２ → ３
            if(!PlayerPrefs.HasKey("tutorial_progress") || PlayerPrefs.GetInt("tutorial_progress")<3){
                PlayerPrefs.SetInt("tutorial_progress",3);
                ExecuteEvents.Execute<IRecieverMessage>(gameObject, null, (recieveTarget, y) => recieveTarget.OnRecieve("OnTutorialView", this.gameObject, "2"));
            }

            if(VelriNex.Server.GetBind("admode_inter") == "1"){
                // Every range containing the cleared floor counts this clear, so overlapping
                // ranges can each trigger an ad.
                for(int i=0;i<floorCnt.Length;i++)
                {
                    Debug.Log(string.Format("floor_range_inter:{0} <= {1} <= {2}",floorRange[i*2],VelriNex.App.floor,floorRange[i*2+1]));
                    if(floorRange[i*2]<=VelriNex.App.floor&&VelriNex.App.floor<=floorRange[i*2+1]){
                        floorCnt[i]++;
                        Debug.Log(string.Format("floor_range_cnt:{0} >= {1}",floorCnt[i],floorCntMAX[i]));
                        if(floorCnt[i]>=floorCntMAX[i])
                        {  
                            floorCnt[i] = 0;
                            if (AdManager.ins != null)
                            {
                                AdManager.ins.ShowInterstitial("floor_inter");
                            }
                        }
                        PlayerPrefs.SetInt("floor_cnt_"+i,floorCnt[i]);
                    }
                }

                {
                    int intervalCnt = 10;
                    if(!int.TryParse(VelriNex.Server.GetBind("destroy_interval_interstitial_cnt"),out intervalCnt))
                    {
                        intervalCnt = 10;
                    }
                    // The default interval is 10, so an interstitial appears whenever winCnt is a
                    // multiple of 10, including 0.
                    if(intervalCnt > 0 && VelriNex.App.winCnt % intervalCnt == 0)
                    {
                        if (AdManager.ins != null)
                        {
                            AdManager.ins.ShowInterstitial("destroy_inter");
                        }
                    }
                }
            }

            if(VelriNex.Server.GetBind("is_careward_cpa") == "1")
            {
                Debug.Log("careward:"+VelriNex.Server.GetBind("careward_stage")+"/"+VelriNex.App.floor);
                // long.Parse throws if the setting is missing or malformed. The comparison uses
                // the floor just cleared, before it advances below.
                if(long.Parse(VelriNex.Server.GetBind("careward_stage"))==VelriNex.App.floor)
                {
                    AD_IGAWorks.instance.FirstTimeExperience("NotifyPid");
                    IDManager.instance.EndTracking(1,(int)VelriNex.App.floor);
                }
            }

            if(VelriNex.Server.GetBind("is_tapjoy_cpe") == "1")
            {
                Debug.Log("tapjoy:"+VelriNex.Server.GetBind("tapjoy_stage_cpe")+"/"+VelriNex.App.floor);
                if(long.Parse(VelriNex.Server.GetBind("tapjoy_stage_cpe"))==VelriNex.App.floor)
                {                
                    TapjoyLib.instance.NotifyPid(VelriNex.Server.GetBind("tapjoy_stage_cpe_id"));
                    IDManager.instance.EndTracking(2,(int)VelriNex.App.floor);
                }
            }

            ReviewManager.instance.CheckPoint_Stage(VelriNex.App.floor);

            Debug.Log(VelriNex.App.loopcnt+"/"+VelriNex.App.stageMax);
            // The floor advances only when loopcnt+1 reaches stageMax; otherwise the same floor is
            // reloaded. At the last stage of a loop, stage wraps to 0 and then becomes 1, loopcnt
            // rises, and stageMax grows to match.
            if(VelriNex.App.loopcnt+1 >= VelriNex.App.stageMax)
            {
                if(VelriNex.App.stage >= VelriNex.App.stagedata.GetLength(0)-1)
                {
                    VelriNex.App.stage = 0;
                    VelriNex.App.loopcnt++;
                    if(VelriNex.App.stageMax < VelriNex.App.loopcnt+1){
                        VelriNex.App.stageMax = VelriNex.App.loopcnt+1;
                    }
                }
                VelriNex.App.stage++;
                VelriNex.App.floor++;
            }
            VelriNex.App.LoadFloorData();
            
            UserDataManager.instance.AppToUser();
            VelriNex.User.Save ();
            ExecuteEvents.Execute<IRecieverMessage>(transform.FindDeep("MainView"), null, (recieveTarget, y) => recieveTarget.OnRecieve("OnUpdateEnemy", this.gameObject, string.Empty));
        }
    }
    private void UpdateBoost()
    {
        // When the boost expires, the speed-cache flag is cleared so UpdateProdSpeed recomputes
        // with a multiplier of 1.
        if(VelriNex.App.boostTimer > 0.0f)
        {
            VelriNex.App.boostTimer-= Time.deltaTime;
            if(VelriNex.App.boostTimer <= 0.0f){
                VelriNex.App.isUpdatedCharaSpeed = false;
                VelriNex.App.prodBoostSpeed = 1.0F;
            }
        }
    }
    private void UpdateProdSpeed()
    {
        // The sum is cached until isUpdatedCharaSpeed is cleared, here or elsewhere.
        if(VelriNex.App.isUpdatedCharaSpeed){ return; }

        double addProdSpeed = 0.0f;
        // Index 0 is skipped, and non-positive speeds are ignored. For example, speeds {x,2,0,3}
        // with boost 2 give prodSpeed 10.
        for(int i=1;i< VelriNex.App.charaSpeed.Length;i++)
        {
            if(VelriNex.App.charaSpeed[i] <= 0) { continue; }
            addProdSpeed+= VelriNex.App.charaSpeed[i];
        }

        VelriNex.App.prodSpeed = addProdSpeed* VelriNex.App.prodBoostSpeed;
        VelriNex.App.isUpdatedCharaSpeed = true;
    }

    private void UpdateFriendHP()
    {
        if(VelriNex.App.enemyEvo >= 1)
        {
            // Runs only against evolved enemies. Negative frame time is passed, and the returned
            // flag starts the game-over sequence next frame.
            VelriNex.App.isGameOverAnim = VelriNex.App.AddHurt(-Time.deltaTime);
        }
    }
    
    private void UpdateEnemyHP()
    {
        
        // Damage scales with frame time, e.g. prodSpeed 120 at 0.016 s deals 1.92; AddDamage's
        // return value starts the clear sequence.
        double damage = VelriNex.App.prodSpeed * Time.deltaTime;
        VelriNex.App.isClearAnim = VelriNex.App.AddDamage(-damage, false);
        // highDamage keeps the largest single-frame damage seen, not a total.
        if(damage > VelriNex.App.highDamage)
        {
            VelriNex.App.highDamage = damage;
        }
    }
   
}
