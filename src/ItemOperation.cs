/*
 * Handles dragging one grid piece. A press lifts it, and Update then makes its model follow the
 * pointer while a layer-9 raycast lifts whichever piece is underneath. On release there are three
 * outcomes: at or above GameController.line the piece is launched toward the monster path; below
 * it, it swaps with the piece underneath; with nothing hit, it returns to its slot. ItemExchange
 * performs swaps through ItemMove, rewrites the shared grids, and runs merge checks on both pieces
 * after the 0.2 s tweens. fisrtPos doubles as the press marker: zero means there is no press to
 * finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using TowerDefense.Level;
using Core.Utilities;
public class ItemOperation : MonoBehaviour
        , IPointerDownHandler
        , IPointerUpHandler
{
    StaticDataMgr staticDataMgr;
    Item item;
    Vector3 fisrtPos;
    private Vector3 downPos;
    private Vector3 upPos;
    private bool isMove;
    GameDataManager manager;
    Item tmpItem;
    Camera cameraUI;
    void Awake()
    {
        item = GetComponent<Item>();
        manager = new GameDataManager();
        staticDataMgr = StaticDataMgr.Ins;
        cameraUI = GameObject.Find("Camera_UI").GetComponent<Camera>();
    }

    #region 按下
    public void OnPointerDown(PointerEventData eventData)
    {
        // Presses are ignored while the shared operationTime is positive; an accepted press sets
        // it to 0.5, which blocks the next one.
        if (GameController.instance.operationTime > 0) return;
        item.PointMusic();
        GameController.instance.operationTime = 0.5f;
        GameController.instance.combo.SetActive(false);
        // Mask 512 is layer 9, so moving the dragged piece to layer 1 keeps its own collider out
        // of the raycasts; it goes back to 9 on a drop.
        gameObject.layer = 1;
        fisrtPos = GameController.instance.allPos[item.itemRow, item.itemColumn];
        downPos = Camera.main.WorldToScreenPoint(fisrtPos);
        // A z of -100 draws the lifted piece in front of its neighbours.
        transform.localPosition = new Vector3(fisrtPos.x, fisrtPos.y, -100);
        isMove = true;
    }

    #endregion

    #region 抬起
    public void OnPointerUp(PointerEventData eventData)
    {
        // A release without a matching accepted press finds fisrtPos at zero and is dropped.
        if (!checkPosition()) return;
        transform.localPosition = new Vector3(fisrtPos.x, fisrtPos.y, fisrtPos.z);
        isMove = false;
        if (tmpItem != null)
        {
            tmpItem.module.transform.localPosition = Vector3.zero;
            tmpItem = null;
        }
        GameController.instance.isOperation = true;
        GameController.instance.comnboCount = 0;
        upPos = Input.mousePosition;
        Vector3 sp = cameraUI.WorldToScreenPoint(item.module.transform.position);
        Vector3 line = GameController.instance.line;
        Vector3 dir = item.module.transform.TransformDirection(Vector3.forward);
        RaycastHit hitInfo;
        LayerMask mask = 512;
        // A collider without an Item, which Update also skips, counts as no piece.
        bool flag = Physics.Raycast(item.module.transform.position, dir, out hitInfo, 1000, mask) && hitInfo.collider.GetComponent<Item>() != null;
        // With no piece under the model and the model below the line, the model slides back and
        // the press marker is cleared.
        if (!flag && sp.y < line.y)
        {
            gameObject.layer = 9;
            item.module.transform.DOLocalMove(Vector3.zero, 0.2f);
            GameController.instance.isOperation = false;
            fisrtPos = Vector3.zero;
            return;
        }
        // At or above the line, the model flies to the path start. The start node's world position
        // is projected by the main camera, given depth 70, then unprojected by the UI camera so
        // the UI-space tween lands over it.
        if (sp.y >= line.y)
        {
            item.transform.Find("background").gameObject.SetActive(false);
            item.GetComponent<Animator>().SetInteger("Animate",3);
            var monsterGO = GameController.instance.levelBorn.GetComponent<MonsterManager>().startNode;
            var pos = Camera.main.WorldToScreenPoint(monsterGO.transform.position);
            pos.z = 70;
            pos = cameraUI.ScreenToWorldPoint(pos);
            item.module.transform.DOMove(pos,0.5f).SetEase(Ease.OutCirc).OnComplete(CreateMonster);
        }
        else
        {
            // Only reached when the raycast hit, since a miss below the line already returned
            // above.
            var item2 = hitInfo.collider.gameObject.GetComponent<Item>();
            item2.module.transform.localPosition = Vector3.zero;
            gameObject.layer = 9;
            StartCoroutine(ItemExchange(item2.itemRow, item2.itemColumn));
        }
    }
    #endregion
    private bool checkPosition() {
        if (Vector3.Magnitude(fisrtPos) == 0)
        {
            return false;
        }
        return true;
    }
    private void CreateMonster() {
        // Monster creation is skipped when no MonsterManager exists, but the piece is still passed
        // to createItemOne and destroyed.
        gameObject.SetActive(false);
        if (Singleton<MonsterManager>.instanceExists)
        {
            Singleton<MonsterManager>.instance.CreateMonster(item.data.id, item.data.quality);
        }
        GameController.instance.createItemOne(item);
        Destroy(gameObject);
    }

    void Update() {
        if (isMove) {
            transform.SetAsLastSibling();
            Vector3 sp = cameraUI.WorldToScreenPoint(transform.position);
            // The model is held 40 pixels above the pointer and slightly nearer the camera than
            // the piece itself.
            Vector3 dp = new Vector3(Input.mousePosition.x,Input.mousePosition.y + 40,sp.z - 5f);
            item.module.transform.position = cameraUI.ScreenToWorldPoint(dp);
            Vector3 dir = item.module.transform.TransformDirection(Vector3.forward);
            LayerMask mask = 512;
            bool flag = Physics.Raycast(item.module.transform.position, dir, out RaycastHit hitInfo, 1000, mask);
            if (hitInfo.collider == null)
            {
                return;
            }
            // Hovering a new piece lifts its model to (0,60,-150) and drops the previously lifted
            // one; hovering the same piece changes nothing.
            if (flag && hitInfo.collider.name != "ColliderItem")
            {
                var item = hitInfo.collider.gameObject.GetComponent<Item>();
                if (tmpItem == null)
                {
                    tmpItem = item;
                    tmpItem.module.transform.localPosition = new Vector3(0,60,-150);
                    return;
                }
                if (item == tmpItem)
                {
                    return;
                }
                tmpItem.module.transform.localPosition = Vector3.zero;
                tmpItem = item;
                tmpItem.module.transform.localPosition = new Vector3(0, 60, -150);
                
            }
        }
    }
    IEnumerator ItemExchange(int targetRow,int targetColumn) {
        // Out of bounds, the piece goes back to its own cell at fisrtPos.
        if (!GameController.instance.CheckRCLegal(targetRow, targetColumn))
        {
            //位置超过边缘
            ItemMove(item.itemRow,item.itemColumn,fisrtPos);
            GameController.instance.isOperation = false;
            yield break;
        }
        
        Item targetItem = GameController.instance.allItems[targetRow, targetColumn];
        Item temp = GameController.instance.allItems[item.itemRow, item.itemColumn];
        // Unity's bool conversion makes this true for a null or destroyed piece.
        if (targetItem == false || temp == false)
        {
            GameController.instance.isOperation = false;
            yield break;
        }
        // The target takes this piece's cell and slot position, and this piece takes the target's
        // cell and position, so both grids end up swapped.
        targetItem.GetComponent<ItemOperation>().ItemMove(item.itemRow, item.itemColumn,fisrtPos);
        ItemMove(targetRow, targetColumn, targetItem.transform.localPosition);
        fisrtPos = Vector3.zero;
        item.transform.Find("module").transform.DOLocalMove(Vector3.zero,0.2f);
        // Waits the length of the move tweens before checking merges from both new cells.
        yield return new WaitForSeconds(0.2f);
        item.CheckAroundBoom(false);
        targetItem.CheckAroundBoom(false);
        GameController.instance.isOperation = false;
    }

    /// <summary>
    /// 物体移动
    /// </summary>
    /// <param name="targetRow"></param>
    /// <param name="targetColumn"></param>
    public void ItemMove(int targetRow, int targetColumn,Vector3 pos)
    {
        //层级置顶
        transform.SetAsLastSibling();
        // Only the target cell is written; in a swap, the other ItemMove call overwrites this
        // piece's old cell.
        item.itemRow = targetRow;
        item.itemColumn = targetColumn;
        GameController.instance.allItems[targetRow, targetColumn] = item;
        staticDataMgr.allItemAttrs[targetRow, targetColumn] = item.data;
        transform.DOLocalMove(pos, 0.2f).OnPlay(delegate
        {
            // The background stays hidden while the piece is moving and returns when the tween
            // completes.
            item.currentImg.gameObject.SetActive(false);
            
        }).OnComplete(delegate       
        {
            item.currentImg.gameObject.SetActive(true);
        });
    }

    /// <summary>
    /// 落死物体
    /// </summary>
    /// <param name="pos"></param>
    public void CurrentItemDrop(Vector3 pos)
    {        
        // Only tweens the piece; its row, column and both grids are left unchanged.
        transform.DOLocalMove(pos, 0.2f).SetEase(Ease.OutCirc);
    }

}
