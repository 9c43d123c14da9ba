/*
 * Wraps native song, machine and wave structures, held as raw pointers, behind the BuzzGUI
 * interface types, so the UI reads engine data through properties rather than pointer arithmetic.
 * Connections, envelopes, layers and waves keep their own PropertyChanged delegate fields and
 * raise them through PropertyChangedRaiser when the owner calls OnPropertyChanged. WaveLayer
 * converts between float samples and the stored sample format, addressing interleaved channels by
 * index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using BuzzGUI.Interfaces;
using System.Collections.ObjectModel;
using BuzzGUI.Common;

namespace BuzzGUI
{    
    /// <summary>
    /// Groups a machine's parameters of one ParameterGroupType; the fields are public so the
    /// creator fills them in after construction.
    /// </summary>
    class ParameterGroup : IParameterGroup
    {
        public unsafe CBuzzMacInterface* pBMI;
        public ParameterGroupType type;
        public List<IParameter> parameters;
        public IMachine machine;

        public ParameterGroup(IMachine m)
        {
            machine = m;
        }

        public IMachine Machine { get { return machine; } }

        public ParameterGroupType Type
        {
            get { return type; }
        }

        public ReadOnlyCollection<IParameter> Parameters
        {
            get
            {
                // A new read-only wrapper is built on every get; it views the live list, so later
                // changes to parameters show through it.
                return new ReadOnlyCollection<IParameter>(parameters);
            }
        }

    }

    /// <summary>
    /// Reads an attribute's fields directly from native memory, so the values always reflect the
    /// current native structure.
    /// </summary>
    class Attribute : IAttribute
    {
        public int index;
        public unsafe CMachineAttribute* pattr;
        public unsafe CBuzzMacInterface* pBMI;

        public unsafe Attribute(int i, CBuzzMacInterface* pbmi, CMachineAttribute* pa)
        {
            index = i;
            pBMI = pbmi;
            pattr = pa;
        }

        /// <summary>
        /// The first pointer-sized field of the structure is a pointer to a null-terminated byte
        /// string, which is copied into a new managed string on each read.
        /// </summary>
        public unsafe string Name { get { return new string(*(sbyte**)pattr); } }
        /// <summary>
        /// Min, max and default are 32-bit ints at byte offsets 4, 8 and 12 from the start of the
        /// structure.
        /// </summary>
        public unsafe int MinValue { get { return *(int*)((byte*)pattr + 4); } }
        public unsafe int MaxValue { get { return *(int*)((byte*)pattr + 8); } }
        public unsafe int DefValue { get { return *(int*)((byte*)pattr + 12); } }
    }

    class MachineConnection : IMachineConnection
    {
        public IMachine source;
        public IMachine destination;
        public Action<float[], bool, SongTime> tap;
        public PropertyChangedEventHandler propertyChanged;

        public MachineConnection(IMachine s, IMachine d) { source = s; destination = d; }

        public IMachine Source { get { return source; } }
        public IMachine Destination { get { return destination; } }

        public bool IsTapped()
        {
            // A tap whose delegate has no Target, such as one bound to a static method, is
            // reported as not tapped.
            return tap != null && tap.Target != null;
        }

        public void OnRemove()
        {
            tap = null;
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            // Handlers are kept in an explicit field so OnPropertyChanged can pass the current
            // delegate chain to PropertyChangedRaiser.
            add { propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(propertyChanged, value); }
            remove { propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(propertyChanged, value); }
        }

        public void OnPropertyChanged(string s)
        {
            PropertyChangedRaiser.Raise(propertyChanged, this, s);
        }
    }

    class Envelope : IEnvelope
    {
        public PropertyChangedEventHandler propertyChanged;
        public unsafe CBuzzSongInterface* pBSI;
        public int waveIndex;
        public int envIndex;
        public Machine machine;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(propertyChanged, value); }
            remove { propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(propertyChanged, value); }
        }

        public void OnPropertyChanged(string s)
        {
            PropertyChangedRaiser.Raise(propertyChanged, this, s);
        }
        /// <summary>
        /// The machine argument is cast to the concrete Machine class, so passing any other
        /// IMachine implementation throws InvalidCastException.
        /// </summary>
        public unsafe Envelope(CBuzzSongInterface* pbsi, int wi, int ei, IMachine m)
        {
            pBSI = pbsi;
            waveIndex = wi;
            envIndex = ei;
            machine = (Machine)m;
        }
    }

    partial class WaveLayer : IWaveLayer
    {
        public PropertyChangedEventHandler propertyChanged;
        public unsafe CBuzzSongInterface* pBSI;
        public int waveIndex;
        public int layerIndex;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(propertyChanged, value); }
            remove { propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(propertyChanged, value); }
        }

        public void OnPropertyChanged(string s)
        {
            PropertyChangedRaiser.Raise(propertyChanged, this, s);
        }
        public unsafe WaveLayer(CBuzzSongInterface* pbsi, int wi, int li, CWaveLevel* pwli)
        {
            pBSI = pbsi;
            waveIndex = wi;
            layerIndex = li;
        }

        public int SampleCount
        {
            set
            {
            }
        }

        /// <summary>
        /// Reads count frames of one channel starting at frame offset, writing one float per frame
        /// into output with a step of outstride; stored samples are interleaved, so frame f of
        /// channel c is element c + f * channelcount.
        /// </summary>
        public unsafe void GetDataAsFloat(float[] output, int outoffset, int outstride, int channel, int offset, int count)
        {
            WaveFormat fmt = this.Format;
            int channelcount = this.ChannelCount;

            // An out-of-range channel, a negative offset or a non-positive count leaves output
            // untouched.
            if (channel >= 0 && channel < channelcount && offset >= 0 && count > 0)
            {
                CWaveLevel* pwl = this.GetWaveLevel();
                short* p = pwl->pData;

                // Extended layers have 8 bytes ahead of the sample data, so the data pointer is
                // moved past them.
                if (this.IsExtended()) p = (short*)((byte*)p + 8);

                for (int i = 0; i < count; i++)
                {
                    float value = 0;

                    // Frames past nSamples produce 0, so output is still filled for all count
                    // frames.
                    if (i + offset < pwl->nSamples)
                    {
                        switch (fmt)
                        {
                            case WaveFormat.PCM16:
                                // Scales by 1/32768, so a stored value of -16384 reads as -0.5.
                                value = p[channel + ((i + offset) * channelcount)] * 0.000030517578125f;
                                break;
                            case WaveFormat.Float:
                                value = ((float*)p)[channel + ((i + offset) * channelcount)];
                                break;
                            case WaveFormat.PCM32:
                                // Scales by 1/2^31 so the full int range maps to about -1 to 1.
                                value = ((int*)p)[channel + ((i + offset) * channelcount)] * 4.6566128730773926e-10f;
                                break;
                            case WaveFormat.PCMU24:
                                // Reads four bytes at the three-byte sample position; the left
                                // then right shift keeps the low 24 bits and sign-extends them, so
                                // 0x800000 becomes -8388608 and reads as -1.0.
                                value = (*(int*)((byte*)p + (channel + ((i + offset) * channelcount)) * 3) << 8 >> 8) * (1.0f / (1 << 23));
                                break;
                        }
                    }

                    output[outoffset] = value;
                    outoffset += outstride;
                }
            }
        }

        /// <summary>
        /// Mirror of GetDataAsFloat: takes one float per frame from input with a step of instride
        /// and stores it converted to the layer's format, clamping to the format's range.
        /// </summary>
        public unsafe void SetDataAsFloat(float[] input, int inoffset, int instride, int channel, int offset, int count)
        {
            WaveFormat fmt = this.Format;
            int channelcount = this.ChannelCount;

            if (channel >= 0 && channel < channelcount && offset >= 0 && count > 0)
            {
                CWaveLevel* pwl = this.GetWaveLevel();
                short* p = pwl->pData;

                if (this.IsExtended()) p = (short*)((byte*)p + 8);

                for (int i = 0; i < count; i++)
                {
                    // Input is read and inoffset advanced even for frames past nSamples, whose
                    // values are simply not stored.
                    float value = input[inoffset];

                    if (i + offset < pwl->nSamples)
                    {
                        switch (fmt)
                        {
                            case WaveFormat.PCM16:
                                {
                                    // 1.0 gives 32768, which is clamped to 32767; -1.0 gives
                                    // -32768 and is stored as is.
                                    double v = value * 32768;
                                    p[channel + ((i + offset) * channelcount)] = (short)((v > short.MaxValue) ? short.MaxValue : ((v < short.MinValue) ? short.MinValue : (int)v));
                                }
                                break;
                            case WaveFormat.Float:
                                ((float*)p)[channel + ((i + offset) * channelcount)] = value;
                                break;
                            case WaveFormat.PCM32:
                                {
                                    // Scales by 2^31 and clamps, so 1.0 stores int.MaxValue.
                                    double v = value * 32768.0 * 65536.0;
                                    ((int*)p)[channel + ((i + offset) * channelcount)] = (int)((v > int.MaxValue) ? int.MaxValue : ((v < int.MinValue) ? int.MinValue : v));
                                }
                                break;
                            case WaveFormat.PCMU24:
                                {
                                    // Scales by 2^23 and clamps to the signed 24-bit range, so 1.0
                                    // becomes 8388607.
                                    double v = value * 32768.0 * 256.0;
                                    int d = (int)((v > 8388607.0) ? 8388607.0 : ((v < -8388608.0) ? -8388608.0 : (int)v));
                                    // Writes through a four-byte pointer but masks so only the low
                                    // three bytes change and the byte belonging to the next sample
                                    // is kept.
                                    int* pd = (int*)((byte*)p + (channel + ((i + offset) * channelcount)) * 3);
                                    *pd = (*pd & ~0xffffff) | (d & 0xffffff);
                                }
                                break;
                        }
                    }

                    // inoffset advances once per frame, matching outoffset in the read path.
                    inoffset += instride;
                }
            }
        }

    }

    /// <summary>
    /// Identifies a wave by its index in the song; layers is filled by whoever creates the wave.
    /// </summary>
    class Wave : IWave
    {
        public PropertyChangedEventHandler propertyChanged;
        public List<IWaveLayer> layers;
        public unsafe CBuzzSongInterface* pBSI;
        public int index;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(propertyChanged, value); }
            remove { propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(propertyChanged, value); }
        }

        public void OnPropertyChanged(string s)
        {
            PropertyChangedRaiser.Raise(propertyChanged, this, s);
        }

        public unsafe Wave(CBuzzSongInterface* pbsi, int i)
        {
            pBSI = pbsi;
            index = i;
        }

        public int Index { get { return index; } }

        public unsafe IEnvelope GetEnvelope(int eindex, IMachine m)
        {
            // A new Envelope object is created on each call, so two calls with the same index
            // return different instances.
            return new Envelope(pBSI, index, eindex, m);
        }
    }

}
