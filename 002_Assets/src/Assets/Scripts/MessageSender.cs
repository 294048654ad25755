/*
 * Forwards a touch to the target as OnRecieve(callFuncName, this GameObject, param).
 */
using UnityEngine;
using UnityEngine.EventSystems;

// タッチ(InputManager2からのSendMessage)やボタンのonClickを target の OnRecieve に送る
public class MessageSender : MonoBehaviour {
	public GameObject target;
	public string callFuncName;
	public string param;

	public void OnTouch () {
		// Only IRecieverMessage handlers on target itself are called. The event data is null
		// because the lambda never uses it.
		ExecuteEvents.Execute<IRecieverMessage> (target, null, (recieveTarget, y) => recieveTarget.OnRecieve (callFuncName, gameObject, param));
	}
}
