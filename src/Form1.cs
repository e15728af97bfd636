/*
 * A form that copies database contents from source to target and then ends the process, without
 * waiting for user input. Form1_Load first copies the storage and then the master database with
 * the _Always calls. If restoreCheck is nonzero, it then copies master, storage and log with the
 * plain calls. Each copy reads the source into m_sysCtrl and then writes that data to the target.
 * Any failed step is traced and ends the process with exit code 0, the same code as success.
 */
using System;
using System.Windows.Forms;

using CommonLib;
using CommonLib.Control;


namespace DBUpdater
{
  public partial class Form1 : Form
  {
    // Working Variable
    private SystemControl m_sysCtrl;

    /// <summary>
    /// Source and target arguments for each database kind, set once by the constructor; each pair
    /// feeds one read-then-write step in Form1_Load.
    /// </summary>
    private string master_source = "";
    private string master_target = "";
    private string storage_source = "";
    private string storage_target = "";
    private string log_source = "";
    private string log_target = "";
    /// <summary>
    /// Set to 512 in the constructor and passed to every read call.
    /// </summary>
    private int max_camera;
    /// <summary>
    /// Zero stops after the always phase; any other value also runs the restore phase.
    /// </summary>
    private int restoreCheck;

    // Constructor
    public Form1( string masterSource, string masterTarget, string storageSource, string storageTarget, string logSource, string logTarget, int restoreCheckValue )
    {
      // Runs first so the Load handler is attached before the form is shown.
      InitializeComponent();

      // One instance serves every step, because each write uses the data kept from the read just
      // before it.
      this.m_sysCtrl = new SystemControl();

      // DB Setting Value
      this.master_source = masterSource;
      this.master_target = masterTarget;
      this.storage_source = storageSource;
      this.storage_target = storageTarget;
      this.log_source = logSource;
      this.log_target = logTarget;
      this.max_camera = 512;
      this.restoreCheck = restoreCheckValue;

      // The same parameter line goes to the debug output and to the DB trace file.
      NVRUtil.OutputDebugString( "@@@@@ DBUpdater Parameters master_source[" + master_source + "] master_target[" + master_target + "] storage_source[" + storage_source + "] storage_target[" + storage_target + "] log_source[" + log_source + "] log_target[" + log_target + "] restoreCheck[" + restoreCheck.ToString() + "]@@@@@" );
      TraceUtil.WriteTraceToFile( "@@@@@ DBUpdater Parameters master_source[" + master_source + "] master_target[" + master_target + "] storage_source[" + storage_source + "] storage_target[" + storage_target + "] log_source[" + log_source + "] log_target[" + log_target + "] restoreCheck[" + restoreCheck.ToString() + "]@@@@@", (int)TRACE_TYPE.TYPE_DB );
    }

    /// <summary>
    /// Every path through this handler ends in Environment.Exit, so the form closes during its own
    /// Load.
    /// </summary>
    private void Form1_Load( object sender, EventArgs e )
    {
      //
      // 무조건 처리하는 부분
      //
      // 스토리지 정보 읽기
      if ( m_sysCtrl.CopyToDictionaryFromDB_Always( storage_source, DB_TYPE.STORAGE, max_camera ) != RET_TYPE.RET_SUCCESS )
      {
        NVRUtil.OutputDebugString( "##### Always DBUpdater Storage CopyToDictionaryFromDB Fail!!!! #####" );
        TraceUtil.WriteTraceToFile( "##### Always DBUpdater Storage CopyToDictionaryFromDB Fail!!!! #####", (int)TRACE_TYPE.TYPE_DB );
        System.Environment.Exit( 0 );
      }

      // Writes the storage data loaded by the preceding read, so the read must come first and use
      // the same DB_TYPE.
      if ( m_sysCtrl.CopyToDBFromDictionary_Always( storage_target, DB_TYPE.STORAGE ) != RET_TYPE.RET_SUCCESS )
      {
        NVRUtil.OutputDebugString( "##### Always DBUpdater Storage CopyToDBFromDictionary Fail!!!! #####" );
        TraceUtil.WriteTraceToFile( "##### Always DBUpdater Storage CopyToDBFromDictionary Fail!!!! #####", (int)TRACE_TYPE.TYPE_DB );
        System.Environment.Exit( 0 );
      }

      // 마스터 정보 읽기
      if ( m_sysCtrl.CopyToDictionaryFromDB_Always( master_source, DB_TYPE.MASTER, max_camera ) != RET_TYPE.RET_SUCCESS )
      {
        NVRUtil.OutputDebugString( "@@@@@ DBUpdater Master CopyToDictionaryFromDB Fail!!!! @@@@@" );
        TraceUtil.WriteTraceToFile( "@@@@@ DBUpdater Master CopyToDictionaryFromDB Fail!!!! @@@@@", (int)TRACE_TYPE.TYPE_DB );
        System.Environment.Exit( 0 );
      }

      // Master is written only after storage has been read and written successfully.
      if ( m_sysCtrl.CopyToDBFromDictionary_Always( master_target, DB_TYPE.MASTER ) != RET_TYPE.RET_SUCCESS )
      {
        NVRUtil.OutputDebugString( "@@@@@ DBUpdater Master CopyToDBFromDictionary Fail!!!! @@@@@" );
        TraceUtil.WriteTraceToFile( "@@@@@ DBUpdater Master CopyToDBFromDictionary Fail!!!! @@@@@", (int)TRACE_TYPE.TYPE_DB );
        System.Environment.Exit( 0 );
      }

      // Reached only when all four always-phase calls returned RET_SUCCESS.
      NVRUtil.OutputDebugString( "##### Always DBUpdater Success!!!! #####");
      TraceUtil.WriteTraceToFile( "##### Always DBUpdater Success!!!! #####", (int)TRACE_TYPE.TYPE_DB );


      //
      // 복구모드일 경우, 합치는 부분
      //
      if ( restoreCheck == 0 )
      {
        // Without restore mode the process ends here, and the log databases are never touched.
        System.Environment.Exit( 0 );
      }

      // 마스터 정보 읽기
      if( m_sysCtrl.CopyToDictionaryFromDB( master_source, DB_TYPE.MASTER, max_camera ) != RET_TYPE.RET_SUCCESS )
      {
        NVRUtil.OutputDebugString( "@@@@@ DBUpdater Master CopyToDictionaryFromDB Fail!!!! @@@@@" );
        TraceUtil.WriteTraceToFile( "@@@@@ DBUpdater Master CopyToDictionaryFromDB Fail!!!! @@@@@", (int)TRACE_TYPE.TYPE_DB );
        System.Environment.Exit( 0 );
      }

      if( m_sysCtrl.CopyToDBFromDictionary( master_target, DB_TYPE.MASTER ) != RET_TYPE.RET_SUCCESS )
      {
        NVRUtil.OutputDebugString( "@@@@@ DBUpdater Master CopyToDBFromDictionary Fail!!!! @@@@@" );
        TraceUtil.WriteTraceToFile( "@@@@@ DBUpdater Master CopyToDBFromDictionary Fail!!!! @@@@@", (int)TRACE_TYPE.TYPE_DB );
        // A failed write ends the run before storage and log are processed, so earlier targets
        // keep their changes.
        System.Environment.Exit( 0 );
      }

      // 스토리지 정보 읽기
      if ( m_sysCtrl.CopyToDictionaryFromDB( storage_source, DB_TYPE.STORAGE, max_camera ) != RET_TYPE.RET_SUCCESS )
      {
        NVRUtil.OutputDebugString( "@@@@@ DBUpdater Storage CopyToDictionaryFromDB Fail!!!! @@@@@" );
        TraceUtil.WriteTraceToFile( "@@@@@ DBUpdater Storage CopyToDictionaryFromDB Fail!!!! @@@@@", (int)TRACE_TYPE.TYPE_DB );
        System.Environment.Exit( 0 );
      }

      if ( m_sysCtrl.CopyToDBFromDictionary( storage_target, DB_TYPE.STORAGE ) != RET_TYPE.RET_SUCCESS )
      {
        NVRUtil.OutputDebugString( "@@@@@ DBUpdater Storage CopyToDBFromDictionary Fail!!!! @@@@@" );
        TraceUtil.WriteTraceToFile( "@@@@@ DBUpdater Storage CopyToDBFromDictionary Fail!!!! @@@@@", (int)TRACE_TYPE.TYPE_DB );
        System.Environment.Exit( 0 );
      }

      // 로그 정보 읽기
      if ( m_sysCtrl.CopyToDictionaryFromDB( log_source, DB_TYPE.LOG, max_camera ) != RET_TYPE.RET_SUCCESS )
      {
        NVRUtil.OutputDebugString( "@@@@@ DBUpdater Log CopyToDictionaryFromDB Fail!!!! @@@@@" );
        TraceUtil.WriteTraceToFile( "@@@@@ DBUpdater Log CopyToDictionaryFromDB Fail!!!! @@@@@", (int)TRACE_TYPE.TYPE_DB );
        System.Environment.Exit( 0 );
      }

      // Log data is copied only in restore mode, after master and storage have both succeeded.
      if ( m_sysCtrl.CopyToDBFromDictionary( log_target, DB_TYPE.LOG ) != RET_TYPE.RET_SUCCESS )
      {
        NVRUtil.OutputDebugString( "@@@@@ DBUpdater Log CopyToDBFromDictionary Fail!!!! @@@@@" );
        TraceUtil.WriteTraceToFile( "@@@@@ DBUpdater Log CopyToDBFromDictionary Fail!!!! @@@@@", (int)TRACE_TYPE.TYPE_DB );
        System.Environment.Exit( 0 );
      }

      NVRUtil.OutputDebugString( "@@@@@ DBUpdater Success!!!! @@@@@" );
      TraceUtil.WriteTraceToFile( "@@@@@ DBUpdater Success!!!! @@@@@", (int)TRACE_TYPE.TYPE_DB );
      // The process also ends on success, so a caller cannot tell success from failure by exit
      // code, only from the trace.
      System.Environment.Exit( 0 );
    }
  }
}
