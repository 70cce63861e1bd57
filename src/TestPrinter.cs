/*
 * A StringWriter that uses a bare newline both as NewLine and for WriteLine with no arguments, and
 * that reports the system default encoding.
 */
using System.Text;
namespace JetBrains.MelbeTra.PsiGen {
  public class TestPrinter : System.IO.StringWriter {
    public TestPrinter() {
      NewLine = "\n";
    }

    public override Encoding Encoding {
      get { return System.Text.Encoding.Default; }
    }

    public override void WriteLine() {
      Write("\n");
    }
  }
}
