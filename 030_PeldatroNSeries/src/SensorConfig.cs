/*
 * Holds the sensor input and output counts together with the array of input states. It builds a
 * comma-separated list of input positions and can make a deep copy by cloning each input. The
 * stored counts are independent of the array length.
 */
using System;
using VideoSource;

namespace Peldatro.NSeries
{
    public class SensorConfig : ICloneable
    {
        public int numberOfOutputs
        {
            get;
            protected set;
        }

        public int numberOfInputs
        {
            get;
            protected set;
        }

        public SensorInput[] Inputs
        {
            get;
            protected set;
        }

        /// <summary>
        /// Lists every input's 1-based position whatever its State or IsEnable value. Three inputs
        /// give "1,2,3", and a null or empty array gives "".
        /// </summary>
        public string TriggeredInputs
        {
            get
            {
                string inputList = string.Empty;

                if (Inputs != null)
                {
                    for (int i = 1; i <= Inputs.Length; i++)
                    {
                        inputList += i;
                        if (i != Inputs.Length)
                        {
                            inputList += ",";
                        }
                    }
                }

                return inputList;
            }
        }

        public SensorConfig(int numberOfInputs, int numberOfOutputs, SensorInput[] inputs)
        {
            this.numberOfInputs = numberOfInputs;
            this.numberOfOutputs = numberOfOutputs;

            // Stores the caller's array reference, so later changes to that array show through
            // Inputs.
            Inputs = inputs;
        }

        /// <summary>
        /// Requires non-null Inputs. Each element is cloned into a new array, so the copy shares no
        /// SensorInput objects with the original.
        /// </summary>
        public object Clone()
        {
            SensorInput[] inputs = new SensorInput[Inputs.Length];
            for (int i = 0; i < Inputs.Length; i++)
            {
                inputs[i] = (SensorInput)Inputs[i].Clone();
            }
            return new SensorConfig(numberOfInputs, numberOfOutputs, inputs);
        }
    }
}
