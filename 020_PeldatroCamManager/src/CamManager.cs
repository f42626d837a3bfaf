/*
 * Finds cameras on the network and keeps named groups of cameras that are stored in two
 * DataTables. The static search methods start a search in each camera family and pass Found_Camera
 * as the per-camera callback and SearchAllCam_complete as the end callback. A shared counter makes
 * the search-ended event and callback fire once, after the last family finishes. The singleton
 * instance holds the groups, and LoadSettings must run before AddCameraGroup or AddCameraToGroup,
 * because it sets the group and relation tables those methods write to.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro;
using VideoSource;
using b900Cam;
using Peldatro.Camera;

namespace Peldatro.CamManager
{
    /// <summary>
    /// 此类为集中管理一组Camera对象的工具
    /// </summary>
    public class CamManager
    {
        #region 相关定义

        /// <summary>
        /// In-memory groups; LoadSettings clears and rebuilds this list from groupInfo.
        /// </summary>
        private List<CameraGroup> cameraGroupList = new List<CameraGroup>();
        /// <summary>
        /// Relation table "CameraInGroup", with one row per camera per group, keyed by CameraID and
        /// GroupID.
        /// </summary>
        private DataTable cameraGroupInfo;
        /// <summary>
        /// Group table "CameraGroup", with GroupID and GroupName columns; it stays null until
        /// LoadSettings succeeds.
        /// </summary>
        private DataTable groupInfo;
        /// <summary>
        /// Called after rows are added to either table.
        /// </summary>
        private UpdateData syncCallBack;

        #endregion

		#region 相关属性
		#endregion

		#region 构造方法
        /// <summary>
        /// The one shared instance, created when the type is first used.
        /// </summary>
        public static CamManager instance = new CamManager();
        #endregion

        #region 搜索局域网内设备相关成员
        /// <summary>
        /// Number of family searches still running; SearchAllCam sets it to 4 and
        /// SearchAllCamOneType sets it to 1.
        /// </summary>
        private static uint SearchAllCam_quantityFinder = 0;
        private static object lockSearchCompleteObj = new object();
        private static object lockOneCameraFindedObj = new object();//一台相机被找到时，触发该事件，该锁用于保证OneCameraFound事件在监听器被删除或添加时的线程同步
        /// <summary>
        /// Adding removes the handler first, so subscribing the same handler twice leaves one copy;
        /// on static accessors Synchronized locks on the type.
        /// </summary>
        public static event SearchStartedHandler SearchStartedEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { searchStartedEvent -= value; searchStartedEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { searchStartedEvent -= value; }
        }
        public static event SearchEndedHandler SearchEndedEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { searchEndedEvent -= value; searchEndedEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { searchEndedEvent -= value; }
        }
        public static event FindCam OneCameraFound
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { lock (lockOneCameraFindedObj) { oneCameraFound -= value; oneCameraFound += value; } }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { lock (lockOneCameraFindedObj) oneCameraFound -= value; }
        }

        /// <summary>
        /// Returns a copy made under the list's lock, so callers can iterate it while a search is
        /// still adding cameras.
        /// </summary>
        public static List<IAMCamera> LastFindedCamList//最近一次搜索到的所有相机列表
        {
            get 
            {
                lock (_lastFindedCamList)//这里加锁防止在该函数返回前有Found_Camera函数时，导致不正确的LastFindedList
                {
                    return new List<IAMCamera>(_lastFindedCamList);		
                }
            }
        }

        public static ConString LastManualAddedCameraConString{ get; set;}

        private static List<IAMCamera> _lastFindedCamList = new List<IAMCamera>();

        private static object searchParam = null;
        
        /// <summary>
        /// Set by each search start; a new search replaces the previous callback.
        /// </summary>
        private static SearchEnded searchEnded = null;
        
        #endregion
        
        /// <summary>
        /// 搜索局域网内所有设备
        /// </summary>
        /// <param name="CallBack">回调函数指针，搜索结束后该函数将被调用</param>
        /// <param name="TimeOut">设置搜索超时时间，搜索超时时间越长，则搜索到设备的可能性越大，且较准确。通常150比较合理</param>
        /// <param name="param">搜索返回后传递给CallBack函数的参数数据</param>
        /// <param name="ipList">非空时，只搜索指定的ip地址的设备</param>
        /// <param name="isNewNseriesSearch">如果搜索到的IPC设备型号为N300，是否判断mac地址</param>
        /// <remarks>
        /// 请提供一个类似如下类型的回调函数
        /// void SearchEnd (object param){ ... }
        /// 该方法被调用时，会有一个Camera.FindCam回调函数，当搜索到符合要求的设备时会被调用
        /// </remarks>
        public static void SearchAllCam(SearchEnded CallBack, uint TimeOut, object param, IPAddress[] ipList = null, bool isNewNseriesSearch = true)
        {
            _lastFindedCamList.Clear();
			OnSeachStartedEvent();
            searchEnded = CallBack;
            searchParam = param;
            // One count per family started below; each family calls SearchAllCam_complete when it
            // ends, and a failed start calls it from the catch. For example, if the N series start
            // throws, the count drops 4→3 there, and the other three completions bring it to 0.
            SearchAllCam_quantityFinder = 4;
            FindCam callBackHandle = Found_Camera;
            // A ThreadAbortException returns at once, so the families after this point are not
            // started.
            try {
                B900Cam.SearchAllCam(TimeOut, callBackHandle, null, SearchAllCam_complete, ipList);
            }
            catch (ThreadAbortException) { return; }                   
            catch (System.Exception ex) { ExceptionManager.Publish(ex); SearchAllCam_complete(); }
			
            try {
                // isNewNseriesSearch is passed only to the N series search.
                Peldatro.NSeries.Camera.SearchAllCam(TimeOut, callBackHandle, null, SearchAllCam_complete, ipList, isNewNseriesSearch);                   
            } 
            catch (ThreadAbortException) { return; }
            catch (System.Exception ex) { ExceptionManager.Publish(ex); SearchAllCam_complete(); }
            
            try {
                Peldatro.BDSeries.Camera.SearchAllCam(TimeOut, callBackHandle, null, SearchAllCam_complete, ipList);              
            } 
            catch (ThreadAbortException) { return; }
            catch (System.Exception ex) { ExceptionManager.Publish(ex); SearchAllCam_complete(); }

			try {
                Peldatro.BSSeries.Camera.SearchAllCam(TimeOut, callBackHandle, null, SearchAllCam_complete, ipList);  
            } 
            catch (ThreadAbortException) { return; }
            catch (System.Exception ex) { ExceptionManager.Publish(ex); SearchAllCam_complete(); }

        }
        
        public static void SearchAllCamOneType(SearchEnded CallBack, uint TimeOut, CamType type)
        {
            _lastFindedCamList.Clear();
			OnSeachStartedEvent();
            searchEnded = CallBack;
            // Only one family runs, so one completion ends the search; ipList is null and param is
            // not stored here.
            SearchAllCam_quantityFinder = 1;
            FindCam callBackHandle = Found_Camera;
            switch (type)
            {
                case CamType.NORMAL: B900Cam.SearchAllCam(TimeOut, callBackHandle, null, SearchAllCam_complete, null); break;
                case CamType.N_SERIES: Peldatro.NSeries.Camera.SearchAllCam(TimeOut, callBackHandle, null, SearchAllCam_complete, null, true); break;
                case CamType.BD_SERIES: Peldatro.BDSeries.Camera.SearchAllCam(TimeOut, callBackHandle, null, SearchAllCam_complete, null); break; 
                case CamType.BS_SERIES: Peldatro.BSSeries.Camera.SearchAllCam(TimeOut, callBackHandle, null, SearchAllCam_complete, null); break;
                default: break;
            }
        }

        private static void SearchAllCam_complete()
        {
            bool ended;
            // The decrement happens under a lock, so when families complete at the same time only
            // one caller sees zero; the events are then raised outside the lock.
            lock (lockSearchCompleteObj) ended = (--SearchAllCam_quantityFinder) == 0;
            if (ended)
            {
				OnSeachEndedEvent();
                if (searchEnded != null) searchEnded();
            }
        }
		
        /// <summary>
        /// Returns null for any type not listed; b3000h maps to the N series class, b2100p to the
        /// BS series class, and only B900Cam takes conString through its constructor.
        /// </summary>
        public static IAMCamera CreateCam(CamType type, ConString conString, string camModel=null)
        {
            IAMCamera cam = null;
            switch(type)
            {
                case CamType.NORMAL: cam = new B900Cam(conString, camModel); break;
                case CamType.N_SERIES: case CamType.b3000h: cam = new Peldatro.NSeries.Camera(camModel); cam.conString = conString; break;
                case CamType.BD_SERIES: cam = new Peldatro.BDSeries.Camera(camModel); cam.conString = conString; break; 
				case CamType.BS_SERIES: case CamType.b2100p: cam = new Peldatro.BSSeries.Camera(camModel); cam.conString = conString; break;
                case CamType.NVR_Main: cam = Peldatro.NVR.NVRProvider.CreateNvr(camModel); cam.conString = conString; cam.CamModel = camModel; break;
            }
            return cam;
        }
        /// <summary>
        /// Adds a camera only if it is non-null and not already in the list, by the list's
        /// Contains. OneCameraFound is raised while the lock is held, so listeners are called in
        /// the order cameras are added and LastFindedCamList waits until they return.
        /// </summary>
        private static object Found_Camera(IAMCamera FindedCam, object param)
        {
            lock (_lastFindedCamList)
            {
                if (FindedCam != null && !_lastFindedCamList.Contains(FindedCam))
                {
                    _lastFindedCamList.Add(FindedCam);
                    OnOneCameraFound(FindedCam, param);
                }
            }
            return null;
        }
        
        /// <summary>
        /// 得到相机组列表
        /// </summary>
        /// <returns>CameraGroup对象 列表</returns>
        public List<CameraGroup> GetCameraGroupList()
        {
            // This is the live list, not a copy, so callers' changes affect the manager.
            return cameraGroupList;
        }
        /// <remarks>
        /// 请勿重复添加同一个group名称
        /// </remarks>
        public void AddCameraGroup(CameraGroup inGroup)
        {
            // Duplicates are detected with the list's Contains, not by GroupName, so a second
            // group with the same name is still added.
            if (inGroup != null && !cameraGroupList.Contains(inGroup))
            {
                cameraGroupList.Add(inGroup);
                // This line throws if LoadSettings has not set groupInfo.
                DataRow info = groupInfo.NewRow();
                if (groupInfo.Columns.Contains("GroupName"))
                    info["GroupName"] = inGroup.GroupName;
                groupInfo.Rows.Add(info);
                if (syncCallBack != null) syncCallBack();
                // GroupID is read back from the row after it is added and syncCallBack has run, so
                // the group takes whatever ID the table or the sync has placed there.
                inGroup.GroupID = Convert.ToInt32(info["GroupID"]);
            }
        }
        
        /// <summary>
        /// 将相机添加进指定相机分组中
        /// </summary>
        /// <param name="group">指定的分组</param>
        /// <param name="addedCameras">待加入指定分组的相机集合</param>
        public void AddCameraToGroup(CameraGroup group, List<IAMCamera> addedCameras)
        {
            // Set only when at least one relation row is added.
            bool isSync = false;
            foreach (IAMCamera cam in addedCameras)
            {
                // A camera already in the group gets no second relation row.
                if (!group.ContainCamera(cam))
                {
                    group.Add(cam);
                    DataRow relatedCam = cameraGroupInfo.NewRow();
                    relatedCam["CameraID"] = cam.CameraID;
                    relatedCam["GroupID"] = group.GroupID;
                    cameraGroupInfo.Rows.Add(relatedCam);
                    isSync = true;
                }
            }
            
            // The sync callback is called only if at least one relation row was added and a
            // callback is set.
            if(isSync && syncCallBack != null)
            {
                syncCallBack();
            }
        }
        
        
        /// <summary>
        /// 删除相机组
        /// </summary>
        public void RemoveCameraGroup()
        {
        }

		/// <summary>
		/// Backing delegates for the public event accessors above.
		/// </summary>
		private static event SearchStartedHandler searchStartedEvent;
		private static event SearchEndedHandler searchEndedEvent;
		private static event FindCam oneCameraFound;
		
		private static void OnSeachStartedEvent()
		{
			if (searchStartedEvent != null) searchStartedEvent();
		}
		private static void OnSeachEndedEvent()
		{
			if (searchEndedEvent != null) searchEndedEvent();
		}
		private static void OnOneCameraFound(IAMCamera FindedCam, object param)
		{
            try
            { lock (lockOneCameraFindedObj) if (oneCameraFound != null) oneCameraFound(FindedCam, param); }
            catch { }
		}


        /// <summary>
        /// 加载配置
        /// </summary>
        /// <param name="info">配置信息集</param>
        /// <param name="syncCallBack">同步方法的回调函数</param>
		public void LoadSettings(DataSet info, UpdateData syncCallBack)
        {
            // The callback is stored even when the tables are missing and the exception below is
            // thrown.
            this.syncCallBack = syncCallBack;
            if(info != null && info.Tables.Contains("CameraInGroup") && info.Tables.Contains("CameraGroup"))
            {
                cameraGroupInfo = info.Tables["CameraInGroup"];
                groupInfo = info.Tables["CameraGroup"];

                // Clearing lets a repeated load replace the groups instead of appending to them.
                if(cameraGroupList == null) cameraGroupList = new List<CameraGroup>();
                cameraGroupList.Clear();

                foreach(DataRow row in groupInfo.Rows)
                {
                    // Reading a field of a deleted row throws DeletedRowInaccessibleException, so
                    // deleted rows are skipped.
                    if(row.RowState == DataRowState.Deleted) continue;

                    // If several rows share a GroupID, only the first creates a group.
                    bool isFind = false;
                    foreach(CameraGroup group in cameraGroupList)
                    {
                        if(group.GroupID == Convert.ToInt32(row["GroupID"]))
                        {
                            isFind = true;
                            break;
                        }
                    }

                    if(!isFind)
                    {
                        CameraGroup group = new CameraGroup();
                        group.GroupID = Convert.ToInt32(row["GroupID"]);
                        group.GroupName = Convert.ToString(row["GroupName"]);
                        // Builds a filter such as "GroupID=5" to select that group's relation
                        // rows.
                        DataRow[] relRows = cameraGroupInfo.Select("GroupID=" + Convert.ToInt32(row["GroupID"]));
                        foreach(DataRow relRow in relRows)
                        {
                            // Cameras come from the connection pool; a CameraID that has no
                            // connection is left out of the group.
                            CamConnection conn = CamConnectionPool.instance.GetConnectionForCamera(Convert.ToInt32(relRow["CameraID"]));
                            if (conn != null)
                            {
                                group.Add(conn.Camera);
                            }
                        }
                        cameraGroupList.Add(group);

                    }
                }
            }
            else
            {
                // Thrown when info is null or either table is missing.
                throw new ObjectSettingsLoadException("CamManager");
            }
        }

        
    }
    
}
