/*
 * Shows a Player form, built from the first command-line argument, until it closes.
 */
using System;
using System.Windows.Forms;

namespace ExternalMotionPlayer
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new Player(args[0]));
        }
    }
}
