/*
 * Plays the story intro. Start types the story text with DOTween, then playScenario slides seven
 * panels in over three chained sequences, each built in the previous one's OnComplete. Meanwhile a
 * level scene loads in the background with activation held back, and the battle button releases
 * it. The over button skips ahead by completing whichever stage is playing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core.Utilities;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class Scenario : MonoBehaviour
{
    /// <summary>
    /// Static, so the pending load is shared by all instances; toLevelOne needs Start to have run
    /// first.
    /// </summary>
    private static AsyncOperation async = null;
    private Text desc;
    private Button btn;
    private GameObject one;
    private GameObject two;
    private GameObject three;
    private GameObject four;
    private GameObject five;
    private GameObject six;
    private GameObject seven;
    public string content = "塔哈玛特丘陵的城堡，比勒尔阿诺德皇室守护着这片土地直到有一天...";

    /// <summary>
    /// The tweens are kept in fields so overSequence can tell which stage is playing.
    /// </summary>
    private Tween twDesc;
    private Tween twOne;
    private Tween twTwo;
    private Tween twThree;
    private Tween twFour;
    private Tween twFive;
    private Tween twSix;
    private Tween twSeven;

    private Sequence dtw;
    private Sequence dtw2;
    private Sequence dtw3;

    private Button over;

    private string s;

    void Awake()
    {
        desc = transform.Find("panel/Text").GetComponent<Text>();
        btn = transform.Find("Button").GetComponent<Button>();
        one = transform.Find("panel/one").gameObject;
        two = transform.Find("panel/two").gameObject;
        three = transform.Find("panel/three").gameObject;
        four = transform.Find("panel/four").gameObject;
        five = transform.Find("panel/five").gameObject;
        six = transform.Find("panel/six").gameObject;
        seven = transform.Find("panel/seven").gameObject;
        over = transform.Find("over").GetComponent<Button>();
        UIUtils.BindBtnListener(btn, toLevelOne);
        UIUtils.BindBtnListener(over, overSequence);
    }
    void Start() {
        // DOText reveals content linearly over 3.5 s, and its completion starts the panel
        // sequence; completing it early through overSequence fires that callback too.
        twDesc = desc.DOText(content, 3.5f).SetEase(Ease.Linear).OnComplete(() =>
        {
            playScenario();
        });
        string scene_name = (string)TableDataMgr.Ins.maps[DataMgr.instance.level]["scene_name"];
        async = SceneManager.LoadSceneAsync(scene_name);
        // With activation off, the loaded scene waits and the operation does not finish until
        // toLevelOne sets the flag to true.
        async.allowSceneActivation = false;
    }
    /// <summary>
    /// Typewriter that appends one character every 0.1 s up to length and then starts the panel
    /// sequence; length must not exceed content's length.
    /// </summary>
    IEnumerator ShowText(int length)
    {
        for (int i = 0; i < length; i++)
        {
            yield return new WaitForSeconds(0.1f);
            s += content[i].ToString();
            desc.text = s;
        }
        playScenario();
        StopAllCoroutines();
    }

    /// <summary>
    /// Stage one waits 1 s, then slides one, two and three to x 0 in 0.5 s each with 0.8 s gaps,
    /// for 1 + 3 × 1.3 = 4.9 s in total. Stage two hides those panels and brings in four. Stage
    /// three hides four and brings in five, six and seven.
    /// </summary>
    private void playScenario()
    {
        dtw = DOTween.Sequence();
        dtw.AppendInterval(1);
        twOne = one.transform.DOLocalMoveX(0, 0.5f).OnStart(() =>
        {
            desc.gameObject.SetActive(false);
        });
        dtw.Append(twOne).AppendInterval(0.8f);
        twTwo = two.transform.DOLocalMoveX(0, 0.5f);
        dtw.Append(twTwo).AppendInterval(0.8f);
        twThree = three.transform.DOLocalMoveX(0, 0.5f);
        dtw.Append(twThree).AppendInterval(0.8f);
        // Each later sequence is created only in this callback, so dtw2 and dtw3 stay null until
        // the stage before them finishes.
        dtw.OnComplete(() =>
        {
            dtw2 = DOTween.Sequence();
            dtw2.AppendInterval(1);
            twFour = four.transform.DOLocalMoveX(0, 0.5f).OnStart(() =>
            {
                one.SetActive(false);
                two.SetActive(false);
                three.SetActive(false);
            });
            dtw2.Append(twFour);
            dtw2.AppendInterval(0.8f);
            dtw2.OnComplete(() =>
            {
                dtw3 = DOTween.Sequence();
                dtw3.AppendInterval(1);
                twFive = five.transform.DOLocalMoveX(0, 0.5f).OnStart(() =>
                {
                    four.SetActive(false);
                });
                dtw3.Append(twFive).AppendInterval(0.8f);
                twSix = six.transform.DOLocalMoveX(0, 0.5f);
                dtw3.Append(twSix).AppendInterval(0.8f);
                twSeven = seven.transform.DOLocalMoveX(0, 0.5f).OnComplete(() =>
                {
                    // The label changes when the last panel arrives, which needs a Text component
                    // on the button's own GameObject.
                    btn.GetComponent<Text>().text = "进入战斗";
                });
                dtw3.Append(twSeven);
            });
        });
    }

    private void toLevelOne()
    {
        async.allowSceneActivation = true;
    }

    /// <summary>
    /// Stages are checked in play order and only the current one is completed. Its OnComplete then
    /// builds the next stage, so each press advances one stage. The SetActive calls hide the
    /// earlier panels as that stage's OnStart callbacks would.
    /// </summary>
    private void overSequence()
    {
        if (checkTween(twDesc))
        {
            twDesc.Complete();
        }
        else if (checkTween(twOne) | checkTween(twTwo) | checkTween(twThree))
        {
            desc.gameObject.SetActive(false);
            dtw.Complete();
        }else if (checkTween(twFour))
        {
            one.gameObject.SetActive(false);
            two.gameObject.SetActive(false);
            three.gameObject.SetActive(false);
            dtw2.Complete();
        }
        else if (checkTween(twFive) || checkTween(twSix) || checkTween(twSeven))
        {
            four.SetActive(false);
            dtw3.Complete();
        }
    }

    private bool checkTween(Tween t)
    {
        // Null covers stages whose sequence has not been built yet.
        return t != null && t.IsPlaying();
    }
}
