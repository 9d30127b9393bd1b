/*
 * Shows a modal dialog with wrapped text and a list of options on a GridRenderer's character
 * framebuffer. openDialog sizes and places the window. render writes the frame, text and option
 * bars into the framebuffer and rebuilds the mesh. update is polled each frame while a dialog is
 * active: it moves the selection with pad or arrow keys through Tools.keyRepeat and follows the
 * mouse over option rows. On confirm it clears the window area and calls the chosen option's
 * callback with its index. ignore_for and ignore_mouse stop the input that opened the dialog from
 * selecting an option right away.
 */
using UnityEngine;

public class UIController
{
    public delegate void UICallback(int option);

    public GridRenderer ui_renderer;
    public bool active = false;
    /// <summary>
    /// Set when a dialog opens and cleared only once mouse button 0 is seen released, so a click
    /// still held from before does not count.
    /// </summary>
    private bool ignore_mouse = false;

    /// <summary>
    /// Column on which both the window and the option labels are centered.
    /// </summary>
    public int dialog_center = 28;
    public int dialog_width = 40;

    string active_text = null;
    Pair<string, UICallback>[] active_options = null;
    int current_option = 0;

    /// <summary>
    /// Last option row the mouse hovered. render is redone only when the hovered row differs from
    /// it.
    /// </summary>
    int mouse_option;
    /// <summary>
    /// Row of the first option, recorded by render and used by update for mouse hit tests.
    /// </summary>
    int option_y_start;

    /// <summary>
    /// Seconds left during which confirm is ignored. update lowers it by a fixed 1/60 per call,
    /// whatever the real frame time.
    /// </summary>
    public float ignore_for = 0f;

    UnityEngine.Vector2 window_tl;
    UnityEngine.Vector2 window_br;

    public UIController(GridRenderer ui_renderer_)
    {
        this.ui_renderer = ui_renderer_;
    }

    /// <summary>
    /// Replaces any dialog already showing. Each option pairs a label with a callback that receives
    /// the option's index, and a null callback just closes the dialog.
    /// </summary>
    public void openDialog(string text, params Pair<string, UICallback>[] options)
    {
        ui_renderer.clearRect(0,0,56,45,0,16);
        active = true;
        ignore_mouse = true;

        ignore_for = 0.3f;


        active_options = options;
        if(active_options == null || active_options.Length == 0)
        {
            active_options = new Pair<string, UICallback>[1] { new Pair<string, UICallback>("Okay", null) };
        }

        current_option = 0;

        // wrap the text
        active_text = Tools.wrapText(text, dialog_width);

        Vect2i text_size = Tools.textSize(active_text);

        for(int i = 0; i < active_options.Length; i++)
        {
            // The window must fit the widest option label plus two columns of padding.
            if(active_options[i].first.Length+2 > text_size.x)
            {
                text_size.x = active_options[i].first.Length+2;
            }
        }

        // The window is centered horizontally on dialog_center and vertically a few rows above the
        // grid's middle. Example: 40x3 text with map_height 45 gives tl (28-20-2, 22-5-1-2) = (6,
        // 14). With two options, br is (6+43, 14+3+4+2) = (49, 23).
        window_tl = new Vector2(dialog_center - text_size.x/2 - 2, (ui_renderer.map_height/2)-(5)-Mathf.FloorToInt(text_size.y/2) - 2);
        window_br = window_tl + new Vector2(text_size.x + 3, text_size.y+4+active_options.Length);
        
        render();
    }

    public void update()
    {
        if(!active)
        {
            return;
        }

        if (ignore_for > 0f)
            ignore_for -= 0.016666668f; //60th of a second

        // While the click that opened the dialog is still held, nothing else is processed.
        if(ignore_mouse)
        {
            if(!InputHandler.mouse_buttons[0])
            {
                ignore_mouse = false;
            }
            return;
        }

        // update options draw
        Vect2i mouse_tile = this.ui_renderer.tileAtScreenPosition(InputHandler.mouse);
        
        // The pad and the keyboard repeat independently under their own names. A held direction
        // fires at once, again after 20 calls, then every 5 calls, or every 8 for keys.
        Vect2i dir = Tools.keyRepeat("UI controller pad repeat", Vect2i.zero, 20, 5, InputHandler.active_pad.four_way);
        int key_repeat = Tools.keyRepeat("UI controller key repeat", 0, 20, 8, InputHandler.last_key);
        if(dir.y == 1 || key_repeat == (int)KeyCode.DownArrow)
        {
            current_option++;
            // Selection clamps at the ends rather than wrapping.
            if(current_option >= active_options.Length)
            {
                current_option = active_options.Length-1;
            }
            render();
        }
        else if(dir.y == -1 || key_repeat == (int)KeyCode.UpArrow)
        {
            current_option--;
            if(current_option < 0 )
            {
                current_option = 0;
            }
            render();
        }
        
        
        // Confirm input is consumed even while ignore_for is still running, and the return skips
        // mouse handling for this frame.
        if(InputHandler.active_pad.a_down || key_repeat == (int)KeyCode.Return || key_repeat == (int)KeyCode.KeypadEnter)
        {
            if (ignore_for <= 0f)
            {

                active = false;
                // drawRect writes one column right of and one row below br, so the cleared area
                // has to reach past br.
                ui_renderer.clearRect((int)window_tl.x, (int)window_tl.y, (int)window_br.x + 2, (int)window_br.y + 2, 0, 16);
                ui_renderer.rebuildFramebufferMesh();
                // submit current option
                if (active_options[current_option].second != null)
                {
                    active_options[current_option].second((int)current_option);
                }
            }

            return;
        }

        // The mouse must be strictly inside the frame's columns. Its row is matched against the
        // option rows that start at option_y_start.
        if(mouse_tile.x > window_tl.x && mouse_tile.x < window_br.x)
        {
            for(int i = 0; i < active_options.Length; i++)
            {
                if(mouse_tile.y == i + option_y_start)
                {
                    
                    if(i != mouse_option)
                    {
                        current_option = i;
                        mouse_option = i;
                        render();
                    }
                    
                    
                    // Clicking a hovered row submits that row at once, subject to the same
                    // ignore_for delay as the keyboard.
                    if(InputHandler.mouse_buttons[0] && ignore_for <= 0f)
                    {
                        active = false;
                        ui_renderer.clearRect((int)window_tl.x, (int)window_tl.y, (int)window_br.x + 2, (int)window_br.y + 2, 0, 16);
                        ui_renderer.rebuildFramebufferMesh();
                        // submit current option
                        if(active_options[i].second != null)
                        {
                            active_options[i].second((int)i);
                        }
                    }
                    
                }
            }
        }
    }

    /// <summary>
    /// Writes characters left to right from (x, y). '\n' returns to start_x on the next row and is
    /// not drawn, and other control characters are skipped. Characters outside the grid are dropped
    /// without advancing x.
    /// </summary>
    public void drawText(int x, int y, string s, int color = 7, int bgcolor = 16)
    {
        int start_x = x;
        foreach(char c in s)
        {

            if(c == '\n')
            {
                x = start_x;
                y++;
            }
            
            if(c < ' ') continue;
            if(x >= ui_renderer.map_width || x < 0 || y < 0 || y >= ui_renderer.map_height) continue;

            ui_renderer.framebuffer[x,y,0] = c;
            ui_renderer.framebuffer[x,y,1] = color;
            ui_renderer.framebuffer[x,y,2] = bgcolor;

            x++;
        }
    }

    /// <summary>
    /// Fills the inclusive rectangle with frame characters in colors 4 and 0xF, using code 32 for
    /// the interior. It then draws a one-cell shadow along the row below and the column to the
    /// right, each starting one cell in from the corner.
    /// </summary>
    public void drawRect(int left, int top, int right, int bottom)
    {
        for(int x = left; x <= right; x++)
        {
            for(int y = top; y <= bottom; y++)
            {
                int c = 32;
                if (x == left && y == top) c = 201;
                if (x == left || x == right) { if (y > top && y < bottom) c = 186; }
                if (x == left && y == bottom) c = 200;
                if (x > left && x < right) { if (y == top || y == bottom) c = 205; }
                if (x == right && y == top) c = 187;
                if (x == right && y == bottom) c = 188;

                ui_renderer.framebuffer[x,y,0] = c;
                ui_renderer.framebuffer[x,y,1] = 4;
                ui_renderer.framebuffer[x,y,2] = 0xF;
            }
        }
        
        for(int x = left+1; x < right+2;x++)
        {
            ui_renderer.framebuffer[x, bottom+1, 0] = 177;
            ui_renderer.framebuffer[x, bottom+1, 1] = 0;
            ui_renderer.framebuffer[x, bottom+1, 2] = 0x10;
        }

        for(int y = top+1; y < bottom+2;y++)
        {
            ui_renderer.framebuffer[right+1 , y, 0] = 177;
            ui_renderer.framebuffer[right+1 , y, 1] = 0;
            ui_renderer.framebuffer[right+1 , y, 2] = 0x10;
        }
    }

    /// <summary>
    /// Redraws the whole window every time, so callers only need to change current_option before
    /// calling it.
    /// </summary>
    public void render()
    {
        int top = (int)window_tl.y;
        int bottom = (int)window_br.y;
        int left = (int)window_tl.x;
        int right = (int)window_br.x;

        drawRect(left, top, right, bottom);

        int x = left + 2;
        int y = top + 2;
        // Text uses foreground 0 and keeps the background that drawRect wrote.
        foreach(char c in active_text)
        {
            if(c == '\n')
            {
                x = left + 2;
                y ++;
            }
            else
            {
                ui_renderer.framebuffer[x, y, 0] = c;
                ui_renderer.framebuffer[x, y, 1] = 0;
                x++;
            }
        }
        

        // Leaves one blank row between the text and the options.
        y+=2;

        option_y_start = y;

        for(int i = 0; i < active_options.Length; i++)
        {
            x = left+2;
            // Each option row gets a bar from left+2 to right-2. Background 9 marks the selected
            // option and 8 the others.
            for(; x < right-1; x++)
            {
                ui_renderer.framebuffer[x, y, 1] = 0xF;
                ui_renderer.framebuffer[x, y, 2] = i == current_option ? 9 : 8;
            }

            // Labels are centered on dialog_center, not on the window, using integer halving: a
            // 4-character label starts at dialog_center-2.
            x = dialog_center-Mathf.FloorToInt(active_options[i].first.Length/2);
            foreach(char c in active_options[i].first)
            {
                ui_renderer.framebuffer[x, y, 0] = c;
                x++;
            }
            y++;
        }

        ui_renderer.rebuildFramebufferMesh();
    }
}
