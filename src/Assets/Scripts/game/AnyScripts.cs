/*
 * Holds shared game enums, a pointer-hold flag and a floating touch joystick. HealthWatcher keeps
 * a static flag true only while the pointer is held on its UI element; GroupCreator also clears
 * it. Joy2 reads the primary button each frame. It places its knob and background where the press
 * began and turns the knob's offset into Direction, scaled by MovementRange so its length stays
 * within 0..1.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public enum GameState
{
    MainMenu,
    InGame,
    Pause
}
public enum AttackTypeEnum
{
    Melee,
    Range,
    AoE
}
public class HealthWatcher : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Static, so every HealthWatcher shares one value; GroupCreator clears it when a game starts
    /// and when it ends.
    /// </summary>
    public static bool ShowHealth;
    #region IPointerDownHandler implementation
    public void OnPointerDown(PointerEventData eventData)
    {
        ShowHealth = true;
    }
    #endregion
    #region IPointerUpHandler implementation
    public void OnPointerUp(PointerEventData eventData)
    {
        ShowHealth = false;
    }
    #endregion
    void Start()
    {
        ShowHealth = false;
    }
}

public class Joy2 : MonoBehaviour
{
    public GameObject JoyBG;
    public RectTransform rectTrans;
    /// <summary>
    /// Knob offset from the press point divided by MovementRange; it becomes zero on release.
    /// </summary>
    public Vector2 Direction;
    private Image img;
    private Vector3 m_StartPos;

    public Vector2 testP;                                        //必须是public的 才能像NGUI一样可以在Inspactor 监视面板里赋值
    /// <summary>
    /// Largest knob offset in pixels from the press point, and also the divisor that scales
    /// Direction.
    /// </summary>
    public int MovementRange = 100;                                        //必须是public的 才能像NGUI一样可以在Inspactor 监视面板里赋值

    public bool Active = true;

    // Use this for initialization
    void Start()
    {
        img = GetComponent<Image>();
        img.enabled = false;
        JoyBG.SetActive(false);
    }

    /// <summary>
    /// The y negation cancels the reversed subtraction, so Direction = (value − start) /
    /// MovementRange. A start of (200,200), a value of (260,120) and a range of 100 give
    /// (0.6,−0.8).
    /// </summary>
    void UpdateVirtualAxes(Vector3 value)
    {
        var delta = m_StartPos - value;
        delta.y = -delta.y;
        delta /= MovementRange;
        Direction = new Vector2(-delta.x, delta.y);
    }
    // Update is called once per frame
    void Update()
    {
        //产生摇杆图片并且指向按下位置

        if (!Active)
        {
            img.enabled = false;
            JoyBG.SetActive(false);
            return;
        }

        Vector3 pos = Input.mousePosition;
        // Presses and drags in the rightmost 6.25% of the screen are ignored. A release there
        // still passes, so the stick hides and Direction resets.
        if (pos.x > Screen.width * 0.9375f && !Input.GetButtonUp("Fire1"))
        {
            return;
        }
        if (Input.GetButtonDown("Fire1"))
        {
            // The press point stays the fixed centre for the whole drag.
            transform.position = m_StartPos = Input.mousePosition;
            img.enabled = true;
            JoyBG.SetActive(true);
            JoyBG.transform.position = m_StartPos;
        }
        else if (Input.GetButtonUp("Fire1"))
        {
            img.enabled = false;
            JoyBG.SetActive(false);
            transform.position = m_StartPos;
            // Passing the start point gives a zero offset, so Direction returns to zero.
            UpdateVirtualAxes(m_StartPos);                    //发送事后摇杆离开图片指向鼠标鼠标抬起位置
        }
        else if (Input.GetButton("Fire1"))
        {
            Vector3 fix = new Vector3(0, 0, 0);
            fix.x = (int)(Input.mousePosition.x - m_StartPos.x);           //求出位置差值
            // Each axis is clamped first, then the magnitude, so the knob stays inside a circle of
            // radius MovementRange. A drag of (300,0) ends at (100,0).
            fix.x = Mathf.Clamp(fix.x, -MovementRange, MovementRange);     //控制X坐标差值不要超出活动范围
            fix.y = (int)(Input.mousePosition.y - m_StartPos.y);
            fix.y = Mathf.Clamp(fix.y, -MovementRange, MovementRange);     //控制Y坐标差值不要超出活动范围

            transform.position = m_StartPos + Vector3.ClampMagnitude(fix, MovementRange);  //ClampMagnitude(矢量，最大长度)指定矢量的长度显示为一定值，将超越指定长度的矢量输入限制在规定范围内。
            //空间位置收到限制
            UpdateVirtualAxes(transform.position);
        }

        JoyBG.transform.position = m_StartPos;
    }


}

public class RotatingBody : MonoBehaviour
{
}
