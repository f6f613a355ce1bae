/*
 * Reads one line of console input that starts filled with a default value, which the user can edit
 * in place until Enter returns the text. The edit buffer and the cursor column stay in step: a
 * buffer index equals the cursor column minus the caret length. Every edit rewrites the whole row
 * through RewriteLine and then puts the cursor back. The text is capped so that it fits on a
 * single console row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Sellalor.MaxDb.Vss
{
    public class ConsoleHelper
    {
        public static string ReadInputWithDefault(string defaultValue, string caret = "> ")
        {
            Console.WriteLine();
            // The default is cut to WindowWidth minus the caret length minus one: with a width of
            // 80 and the caret "> ", at most 77 characters are shown and kept.
            List<char> buffer = defaultValue.ToCharArray().Take(Console.WindowWidth - caret.Length - 1).ToList();
            Console.Write(caret);
            Console.Write(buffer.ToArray());
            Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop);
            // Keys are read without echo, so only what RewriteLine writes appears on screen; the
            // Enter that ends the loop is not stored.
            for (ConsoleKeyInfo keyInfo = Console.ReadKey(true); keyInfo.Key != ConsoleKey.Enter; keyInfo = Console.ReadKey(true))
            {
                switch (keyInfo.Key)
                {
                    case ConsoleKey.LeftArrow:
                        // Left stops at the caret and right stops at the end of the text, so the
                        // cursor never leaves the buffer's range.
                        Console.SetCursorPosition(Math.Max(Console.CursorLeft - 1, caret.Length), Console.CursorTop);
                        break;
                    case ConsoleKey.RightArrow:
                        Console.SetCursorPosition(Math.Min(Console.CursorLeft + 1, caret.Length + buffer.Count), Console.CursorTop);
                        break;
                    case ConsoleKey.Home:
                        Console.SetCursorPosition(caret.Length, Console.CursorTop);
                        break;
                    case ConsoleKey.End:
                        Console.SetCursorPosition(caret.Length + buffer.Count, Console.CursorTop);
                        break;
                    case ConsoleKey.Backspace:
                        if (Console.CursorLeft > caret.Length)
                        {
                            // Backspace removes the character before the cursor: with a caret
                            // length of 2 and the cursor at column 5, buffer index 2 is removed
                            // and the cursor lands on column 4.
                            int left = Math.Max(Console.CursorLeft - 1, caret.Length);
                            buffer.RemoveAt(Console.CursorLeft - caret.Length - 1);
                            RewriteLine(caret, buffer);
                            Console.SetCursorPosition(left, Console.CursorTop);
                        }
                        break;
                    case ConsoleKey.Delete:
                        // Delete removes the character under the cursor, so the cursor column
                        // stays where it is.
                        if (Console.CursorLeft < caret.Length + buffer.Count)
                        {
                            var cursorLeft = Console.CursorLeft;
                            buffer.RemoveAt(Console.CursorLeft - caret.Length);
                            RewriteLine(caret, buffer);
                            Console.SetCursorPosition(cursorLeft, Console.CursorTop);
                        }
                        break;
                    // The up arrow is ignored.
                    case ConsoleKey.UpArrow:
                        break;
                    default:
                        {
                            char keyChar = keyInfo.KeyChar;
                            // Characters below space, such as control keys and keys that produce
                            // no character, are dropped.
                            if (keyChar >= ' ')
                            {
                                int targetCursorPosition = Console.CursorLeft + 1;
                                // Insertion stops once the caret plus the text would reach the
                                // last column. This matches the cap on the default, so the text
                                // never wraps onto a second row.
                                if (targetCursorPosition <= Console.WindowWidth && caret.Length + buffer.Count < Console.WindowWidth - 1)
                                {
                                    buffer.Insert(Console.CursorLeft - caret.Length, keyChar);
                                    RewriteLine(caret, buffer);
                                    Console.SetCursorPosition(targetCursorPosition, Console.CursorTop);
                                }
                            }
                            break;
                        }
                }
            }
            Console.Write(Environment.NewLine);
            return new string(buffer.ToArray());
        }

        /// <summary>
        /// Blanks the current row with WindowWidth minus one spaces, then redraws the caret and the
        /// whole buffer from column 0, which leaves the cursor after the text.
        /// </summary>
        private static void RewriteLine(string caret, List<char> buffer)
        {
            Console.SetCursorPosition(0, Console.CursorTop);
            Console.Write(new string(' ', Console.WindowWidth - 1));
            Console.SetCursorPosition(0, Console.CursorTop);
            Console.Write(caret);
            Console.Write(buffer.ToArray());
        }
    }
}
