/*
 * Carries two ErrorUserAction values, ChooseAction and UserAction, an untyped parameter object and
 * a decoder error number.
 */
using System;

namespace Quasavel.CodeReader.Core
{
    public class UserInterventionEventArgs : EventArgs
    {
        public ErrorUserAction ChooseAction { get; set; }
        public ErrorUserAction UserAction { get; set; }
        public object UserActionParams { get; set; }
        public int DecoderError { get; set; }
    }
}
