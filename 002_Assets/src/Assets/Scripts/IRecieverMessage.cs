/*
 * Extends IEventSystemHandler so that ExecuteEvents.Execute can deliver named messages to
 * implementers.
 */
using UnityEngine;
using UnityEngine.EventSystems;

// ボタンやアニメーションから送られるメッセージを受け取るインターフェイス
public interface IRecieverMessage : IEventSystemHandler {
	void OnRecieve(string callFuncName, GameObject sender, string param);
}
