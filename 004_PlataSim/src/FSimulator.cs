/*
 * Implements IPlc by delegating each call, with no extra logic, to one of two backends. Mode,
 * node, interface, port, run control and the block transfers of links, I/O, memory, program and
 * project go to a private FDSimulator instance. Single bit, byte and word access, scan time and
 * the message log go to the static NetPlc class. Because the class derives from
 * MarshalByRefObject, callers in another application domain use it through a proxy rather than a
 * copy.
 */
using System;
using System.Data;
using System.Windows.Forms;
using calrero;
using Channels;

namespace FSim
{
    /// <summary>
    /// Summary description for FSimulator.
    /// </summary>
    public class FSimulator : MarshalByRefObject, IPlc
    {
        /// <summary>
        /// Created together with each FSimulator and never replaced. Anything set through SetMode,
        /// SetNode, SetInterface or SetCOM is kept by this object, not by FSimulator.
        /// </summary>
        calrero.FDSimulator fds = new FDSimulator();

        public FSimulator()
        {
        }

        public void RunHMI(byte[] hmi)
        {
            fds.RunHMI(hmi);
        }

        public int FlashWrite()
        {
            return fds.FlashWrite();
        }

        public bool SetMode
        {
            get { return fds.SetMode; }
            set { fds.SetMode = value; }
        }

        public short SetNode
        {
            // The explicit cast narrows the backend value to 16 bits. In the default unchecked
            // context, 40000 would read back as -25536.
            get { return (short)fds.SetNode; }
            set { fds.SetNode = value; }
        }

        public int SetInterface(int itype) {
            return fds.SetInterface(itype);
        }

        /// <summary>
        /// The exposed name differs from the backend name: the port goes to SetComPort, and its int
        /// result is returned unchanged.
        /// </summary>
        public int SetCOM(byte port) {
            return fds.SetComPort(port);
        }


       

        #region Methods

        public string GetControllerType()
        {
            return fds.GetControllerType();
        }

        public int GetStatus()
        {
            return fds.GetStatus();
        }

        public void Start(bool step)
        {
         
            fds.Start(step);
        }

        public void Stop(bool step)
        {
            
            fds.Stop(step);
        }

        public void Step(int steps)
        {
            
            fds.Step(steps);
        }

        public void StepAuto(int steps)
        {

            fds.StepAuto(steps);
        }


        /// <summary>
        /// обмен данными с ПЛК около 30 мсек
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="size"></param>
        /// <param name="plcaddr"></param>
        /// <returns></returns>
        public bool PlcWriteLinks(byte[] buffer, int size, int plcaddr) {
         
            return fds.PlcWriteLinks(buffer, size, plcaddr);
        }
        
        /// <summary>
        /// обмен данными с ПЛК около 30 мсек
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="size"></param>
        /// <param name="plcaddr"></param>
        /// <returns></returns>
        public bool PlcReadLinks(ref byte[] buffer, int size, int plcaddr) {
         
            // The buffer is passed by ref, so the backend may replace the array. Callers should
            // read from the variable after the call, not from an earlier reference to it.
            return fds.PlcReadLinks(ref buffer, size, plcaddr);
        }
        
        /// <summary>
        /// обмен данными с ПЛК около 30 мсек
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="size"></param>
        /// <param name="plcaddr"></param>
        /// <returns></returns>
        public bool PlcWriteIO(byte[] buffer, int size, int plcaddr) {
         
            return fds.PlcWriteIO(buffer, size, plcaddr);
        }
        
        /// <summary>
        /// обмен данными с ПЛК около 30 мсек
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="size"></param>
        /// <param name="plcaddr"></param>
        /// <returns></returns>
        public bool PlcReadIO(ref byte[] buffer, int size, int plcaddr) {
         
            return fds.PlcReadIO(ref buffer, size, plcaddr);
        }
        
        /// <summary>
        /// обмен данными с ПЛК около 30 мсек
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="size"></param>
        /// <param name="plcaddr"></param>
        /// <returns></returns>
        public bool PlcWriteMem(byte[] buffer, int size, int plcaddr) {
         
            return fds.PlcWriteMem(buffer, size, plcaddr);
        }
        
        /// <summary>
        /// обмен данными с ПЛК около 30 мсек
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="size"></param>
        /// <param name="plcaddr"></param>
        /// <returns></returns>
        public bool PlcReadMem(ref byte[] buffer, int size, int plcaddr) {
         
            return fds.PlcReadMem(ref buffer, size, plcaddr);
        }

        public bool PlcReadProgram(ref byte[] buffer, int size, int plcaddr) {
         
            // This is the only read or write transfer here without the summary block. It forwards
            // in the same way as the others.
            return fds.PlcReadProgram(ref buffer, size, plcaddr);
        }
        
        /// <summary>
        /// обмен данными с ПЛК около 30 мсек
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="size"></param>
        /// <param name="plcaddr"></param>
        /// <returns></returns>
        public bool PlcWriteProgram(byte[] buffer, int size, int plcaddr) {
         
            return fds.PlcWriteProgram(buffer, size, plcaddr);
        }

        public bool PlcWriteProject(byte[] buffer, int size, int plcaddr) {
            
            return fds.PlcWriteProject(buffer, size, plcaddr);
        }

        public bool Upload()
        {
          
            // Upload maps to the backend's UploadDLL and returns its result.
            return fds.UploadDLL();
        }

        // -----------------------------------------------------------------------------


        public bool GetBit(int addr)
        {
            // From here on, calls go to the static NetPlc, not to fds. The values read and written
            // are shared by every FSimulator in the process.
            return NetPlc.GetBit(addr);
        }

        public void SetBit(int addr,bool bit)
        {
            NetPlc.SetBit(addr,bit);
        }

        public int GetWord(int addr)
        {
            return NetPlc.GetWord(addr);
        }

        public void SetWord(int addr,int w)
        {
            // The int is truncated to short before storing. For example, 70000 keeps its low 16
            // bits and is stored as 4464.
            NetPlc.SetWord(addr,(short)w);
        }

        public int GetByte(int addr)
        {
            return NetPlc.GetByte(addr);
        }

        public void SetByte(int addr,int w)
        {
            // The value is cast to short, not byte, before it is handed to NetPlc.SetByte.
            NetPlc.SetByte(addr,(short)w);
        }

        public int GetScanTime()
        {
            // GetScanTime returns whatever NetPlc.GetScans reports, with no conversion.
            return NetPlc.GetScans();
        }

        public DataTable GetCurrentMessages(string dt)
        {
            DataTable r, d1;
            // Locking on the NetPlc type object serializes this read with CheckCurrentMessages.
            lock (typeof(NetPlc))
            {
                d1 = NetPlc.GetMessages(dt);
                if (d1 == null)
                    d1 = new DataTable();
                // The copy is taken inside the lock. The returned table is a separate snapshot
                // that changes to NetPlc's table after this call do not affect.
                r = d1.Copy();
            }
            return r;
        }

        public bool CheckCurrentMessages(string dt)
        {
            bool r = false;
            // This takes the same lock as GetCurrentMessages, so a check never overlaps a fetch
            // made through this class.
            lock (typeof(NetPlc))
            {
                r = NetPlc.CheckMessages(dt);
            }
            return r;
        }

        public void StoreMessage(int group, int val)
        {
            NetPlc.AddRecord(group,val);
        }

        #endregion
    }
}
