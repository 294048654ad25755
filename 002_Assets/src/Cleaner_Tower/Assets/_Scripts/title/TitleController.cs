/*
 * Runs the title scene as a small state machine. It starts in LOADING until TitleModel reports
 * isInited, then switches to TITLE and shows the tap prompt through TitleView. In TITLE, a tap on
 * the background object loads the Loading scene. Init wires InputManager2 so that releasing a
 * button sends OnTouch to the touched object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using MiniJSON;
using System.Collections.Generic;

public class TitleController : MonoBehaviour, IRecieverMessage {
    public enum TITLE_STATUS : int {	// シーン状態
        LOADING = 0,
        TITLE,
        MENU,
        SHOP,
        NONE,
    };

    public TITLE_STATUS status;
    TITLE_STATUS oldStatus;

    TitleView titleView;
    TitleModel titleModel;

    public void OnRecieve(string callFuncName, GameObject sender, string param)
    {
        Debug.Log("callFuncName:" + callFuncName + ", sender:" + sender + ", param:" + param);
        // Input counts only in TITLE, and switching to NONE straight away stops a second tap from
        // starting the scene load again.
        if (status == TITLE_STATUS.TITLE)
        {
            if (sender.name == "Bt_Bg")
            {
                status = TITLE_STATUS.NONE;
                Application.LoadLevel("Loading");
            }
        }
    }

    string objectName = "TitleView";			// このスクリプトをアタッチしたGameObjectの名前

    void Start()
    {
        // The GameObject is renamed on start, so anything that looks it up by name must use
        // "TitleView".
        gameObject.name = objectName;
        status = TITLE_STATUS.LOADING;
        oldStatus = TITLE_STATUS.LOADING;
        titleView = GetComponent<TitleView>();
        titleModel = GetComponent<TitleModel>();
        StartCoroutine(Init());
    }

    IEnumerator Init()
    {
        // InputManager2 may be created after this scene starts, so the handlers are assigned only
        // once its instance exists.
        while (InputManager2.instance == null)
        {
            yield return null;
        }

        InputManager2.instance.OnButtonDown = (obj) =>
        {
        };

        InputManager2.instance.OnButtonOn = (obj) =>
        {
        };

        InputManager2.instance.OnButtonOff = () =>
        {
        };

        InputManager2.instance.OnButtonUp = (obj) =>
        {
			// Receivers without an OnTouch method are ignored instead of causing an error.
			obj.SendMessage("OnTouch", SendMessageOptions.DontRequireReceiver);
        };

    }

    void Update () {
        switch (status)
        {
            // The move to TITLE happens on the first frame after the model is ready, and
            // titleView.Init runs exactly once because status then leaves LOADING.
            case TITLE_STATUS.LOADING:
                if (titleModel.isInited == false)
                {
                }
                else
                {
                    status = TITLE_STATUS.TITLE;
                    titleView.Init();
                }
                break;
            case TITLE_STATUS.TITLE:
                if (oldStatus != status)
                {
                }
                break;
        }
        // oldStatus holds the previous frame's state, so a state change can be detected in the
        // next Update.
        oldStatus = status;
    }
}
