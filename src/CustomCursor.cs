/*
 * Swaps the system cursor for cursorTexture while the screen's reported DPI is above
 * minimumScreenDPI, rechecking on enable and every frame, and puts the default cursor back when
 * disabled.
 */
using UnityEngine;

public class CustomCursor : MonoBehaviour
{
    public Texture2D cursorTexture;
    public int minimumScreenDPI = 180;
    public Vector2 cursorHotspot = Vector2.zero;

    private bool _hasLargeCursor = false;
    public bool hasLargeCursor
    {
        get { return _hasLargeCursor; }
        private set { _hasLargeCursor = value; }
    }

    private void OnEnable()
    {
        UpdateCursor();
    }

    private void OnDisable()
    {
        SetDefaultCursor();
    }

    private void Update()
    {
        UpdateCursor();
    }

    private void UpdateCursor()
    {
        // Strictly greater: at exactly 180 DPI, or when Unity reports 0 because the DPI is
        // unknown, the default cursor is kept.
        bool screenHasLargeCursorDPI = Screen.dpi > minimumScreenDPI;

        // Cursor.SetCursor is only called when this result differs from hasLargeCursor, not on
        // every frame.
        if (screenHasLargeCursorDPI != hasLargeCursor)
        {
            if (screenHasLargeCursorDPI)
            {
                SetLargeCursor();
            }
            else
            {
                SetDefaultCursor();
            }
        }
    }

    private void SetLargeCursor()
    {
        Cursor.SetCursor(cursorTexture, cursorHotspot, CursorMode.Auto);
        hasLargeCursor = true;
    }

    private void SetDefaultCursor()
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        hasLargeCursor = false;
    }
}
