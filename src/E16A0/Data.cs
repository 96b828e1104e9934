/*
 * Defines the values for id 0x16A0: three Int16 pressure sensor readings that are packed into and
 * unpacked from Parameters in a fixed order, with no reply values. The file also defines an
 * EventArgs wrapper that carries one Data to event subscribers. Unlike the command files, this
 * Data has no bulk field.
 */
using System;
using IA.Common.StandardCommunication;
using Bulk;
using TestLibrary;

namespace E16A0
{
    /// <summary>
    /// One set of readings: main board, safety and pre-amp sensor values, each stored as an Int16.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// Default id 0x16A0; the Id setter can replace it.
        /// </summary>
        private UInt16 id = 0x16A0;

        public Int16 internalp0Mainboardpressuresensor;
        public Int16 internalp1Safetypressuresensor;
        public Int16 internalp2S_B_pre_amppressuresensor;
        
        
        public UInt16 Id
        {
            get { return id; }
            set { id = value; }
        }


        #region properties

        #region *p0Mainboardpressuresensor*
        public Int16 p0Mainboardpressuresensor()
        {
            return internalp0Mainboardpressuresensor;
        }
        public void p0Mainboardpressuresensor(Int16 p0Mainboardpressuresensor)
        {
            internalp0Mainboardpressuresensor = p0Mainboardpressuresensor;
        }
        #endregion

        #region *p1Safetypressuresensor*
        public Int16 p1Safetypressuresensor()
        {
            return internalp1Safetypressuresensor;
        }
        public void p1Safetypressuresensor(Int16 p1Safetypressuresensor)
        {
            internalp1Safetypressuresensor = p1Safetypressuresensor;
        }
        #endregion

        #region *p2S_B_pre_amppressuresensor*
        public Int16 p2S_B_pre_amppressuresensor()
        {
            return internalp2S_B_pre_amppressuresensor;
        }
        public void p2S_B_pre_amppressuresensor(Int16 p2S_B_pre_amppressuresensor)
        {
            internalp2S_B_pre_amppressuresensor = p2S_B_pre_amppressuresensor;
        }
        #endregion

        #endregion


        public Data()
        {
            // All three readings start at 0.
            SetParameters(0,0,0);
        }
        public Data(Int16 p0Mainboardpressuresensor, Int16 p1Safetypressuresensor, Int16 p2S_B_pre_amppressuresensor)
        {
            SetParameters(p0Mainboardpressuresensor,p1Safetypressuresensor,p2S_B_pre_amppressuresensor);
        }



        public void SetParameters(Int16 p0Mainboardpressuresensor, Int16 p1Safetypressuresensor, Int16 p2S_B_pre_amppressuresensor)
        {

            this.internalp0Mainboardpressuresensor = p0Mainboardpressuresensor;
            this.internalp1Safetypressuresensor = p1Safetypressuresensor;
            this.internalp2S_B_pre_amppressuresensor = p2S_B_pre_amppressuresensor;      

        }
        
        /// <summary>
        /// Rewinds, then reads three Int16 values in the order p0, p1, p2, the same order
        /// GetParameters writes. Reordering either method swaps the readings.
        /// </summary>
        public void SetParameters(Parameters parameters)
        {

            parameters.Position = 0;

                        
            internalp0Mainboardpressuresensor = parameters.ReadInt16(); 
                        
            internalp1Safetypressuresensor = parameters.ReadInt16(); 
                        
            internalp2S_B_pre_amppressuresensor = parameters.ReadInt16(); 
        
        }



        /// <summary>
        /// Only rewinds, because there are no reply values.
        /// </summary>
        public void SetReplyParameters(Parameters parameters)
        {
            parameters.Position = 0;

        }


        #region *GetParameters*
        public Parameters GetParameters()
        {
            Parameters parameters = new Parameters();


            parameters.Write(internalp0Mainboardpressuresensor);

            parameters.Write(internalp1Safetypressuresensor);

            parameters.Write(internalp2S_B_pre_amppressuresensor);



            return parameters;
          
        }
        #endregion


        #region *GetReplyParameters*
        /// <summary>
        /// Always empty, matching the lack of reply fields.
        /// </summary>
        public Parameters GetReplyParameters()
        {
            Parameters parameters = new Parameters();

            return parameters;
          
        }
        #endregion
    }



    /// <summary>
    /// Carries one Data to Handler subscribers; the field is public and can be replaced.
    /// </summary>
    public class Args : EventArgs
    {
        public Data Data;

        public Args(Data t)
        {
            Data = t;
        }
    }


}
