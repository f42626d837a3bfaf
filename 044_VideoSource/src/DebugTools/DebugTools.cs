/*
 * Builds readable call-stack descriptions for debugging. GetStack captures a StackTrace with file
 * and line information for a thread, GetStackItem turns each frame into a StackItem, and frames
 * that have no method or declaring type are dropped. GetStackString joins the items into one
 * string, one frame per line.
 */
using System;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;

namespace DebugTools {
  /// <summary>
  /// Plain data for one stack frame; Params holds the parameter list already formatted as "Type
  /// name" pairs separated by commas.
  /// </summary>
  public class StackItem {
    public string Module;
    public string ClassName;
    public string MethodName;
    public string Params;

    public string FileName;
    public int Line;

    /// <summary>
    /// Gives "Class.Method(params)" followed by the file name and line in parentheses; without file
    /// information the text ends after the parameter list.
    /// </summary>
    public override string ToString() {
      return string.Format("{0}.{1}({2}) {3}",
          ClassName, MethodName, Params,
          FileName != null ? FileName + " (" + Line.ToString() + ")" : "");
    }
  }

  public class Dbg {
    public static string GetStackString() {
      StringBuilder builder = new StringBuilder();
      StackItem[] stack = GetStack();

      // Index 3 skips GetStack(Thread), GetStack() and GetStackString, so the text starts at the
      // caller, provided none of those frames was dropped.
      for (int i = 3; i < stack.Length; i++)
        builder.Append(stack[i].ToString() + Environment.NewLine);

      return builder.ToString();
    }

    public static StackItem[] GetStack() {
      return GetStack(Thread.CurrentThread);
    }

    public static StackItem[] GetStack(Thread targetThread) {
      List<StackItem> lstStack = new List<StackItem>();
      // Passing true asks for file names and line numbers, which stay null and 0 when no debug
      // symbols are found.
      StackTrace stackTrace = new StackTrace(targetThread, true);

      for (int i = 0; i < stackTrace.FrameCount; i++) {
        StackItem stackItem = GetStackItem(stackTrace.GetFrame(i));
        if (stackItem != null)
          lstStack.Add(stackItem);
      }
      return lstStack.ToArray();
    }

    private static StackItem GetStackItem(StackFrame sf) {
      if (sf == null)
          return null;
      MethodBase methodBase = sf.GetMethod();
      // Frames without a method or reflected type are skipped, so the array can be shorter than
      // FrameCount.
      if (methodBase == null || methodBase.ReflectedType == null)
          return null;

      StackItem stackItem = new StackItem();

      stackItem.Module = methodBase.Module.Assembly.FullName;
      stackItem.ClassName = methodBase.ReflectedType.Name;
      stackItem.MethodName = methodBase.Name;
      stackItem.FileName = sf.GetFileName();
      stackItem.Line = sf.GetFileLineNumber();

      StringBuilder pars = new StringBuilder();
      ParameterInfo[] infoParams = methodBase.GetParameters();

      for (int i = 0; i < infoParams.Length; i++) {
        ParameterInfo infoParam = infoParams[i];
        pars.Append(infoParam.ParameterType.Name);
        pars.Append(" ");
        pars.Append(infoParam.Name);

        // A comma goes after every parameter except the last.
        if (i != infoParams.Length - 1)
          pars.Append(", ");
      }

      stackItem.Params = pars.ToString();

      return stackItem;
    }
  }
}
