/*
 * Tracks which keys are held on one control: Attach hooks KeyDown and KeyUp, which add and remove
 * keys in a list that IsKeyPressed searches.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace gamekz
{
    /// <summary>
    /// 按键状态: follows the control's KeyDown and KeyUp and tells which keys are down now.
    /// </summary>
    public class KeyHandler
    {
        private List<Key> pressedKeys = new List<Key>();

        public void Attach(UserControl target)
        {
            target.KeyDown += new KeyEventHandler(target_KeyDown);
            target.KeyUp += new KeyEventHandler(target_KeyUp);
        }

        private void target_KeyDown(object sender, KeyEventArgs e)
        {
            // A repeated KeyDown for a held key adds nothing, so the single KeyUp, as List.Remove
            // drops only the first match, always clears the key.
            if (!pressedKeys.Contains(e.Key))
            {
                pressedKeys.Add(e.Key);
            }
        }

        private void target_KeyUp(object sender, KeyEventArgs e)
        {
            pressedKeys.Remove(e.Key);
        }

        public bool IsKeyPressed(Key key)
        {
            return pressedKeys.Contains(key);
        }
    }
}
