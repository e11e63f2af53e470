/*
 * Holds the server, database, report name and cluster flag shared by the drill-down input classes.
 */
using DevExpress.Data;

  namespace DRARIVEL.Acctg.MIPSMO
  {
      public abstract class InputBase
      {
          public string DatabaseName { get; set; }

          public string ServerName { get; set; }

          public string ReportName { get; set; }
          public bool IsClusterModeDatabase { get; set; }

      }
  }
