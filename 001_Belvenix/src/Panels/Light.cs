/*
 * Two small holders for highlighted errors. LightErrorInfo ties an ID, a Word Range, a highlight
 * type and a selection flag together, and releases the Range when disposed. LightPara pairs a
 * paragraph's text and start/end offsets with the error view models found in it.
 */
using NetOffice.WordApi;
using System;
using System.Windows;
using System.Windows.Controls;
using Belvenix.Utils;
using Belvenix.Singleton;
using System.Collections.Generic;
using Belvenix.Models;
using Belvenix.Services;

namespace Belvenix.Panels
{
    public class LightErrorInfo : IDisposable
    {
        public int ID;
        public Range ErrorRange { get; private set; }
        public NHilightType ErrorHilightType;
        public bool Selected;

        public LightErrorInfo(int idInit, Range errorRangeInit, NHilightType errorHilightTypeInit, bool selectedInit)
        {
            ID = idInit;
            Selected = selectedInit;
            ErrorRange = errorRangeInit;
            ErrorHilightType = errorHilightTypeInit;
        }

        public void Dispose()
        {
            // Any failure while releasing the Range is swallowed and the reference is cleared
            // anyway, so a repeated Dispose finds null and does nothing.
            try
            {
                ErrorRange?.Dispose();
            }
            catch { }
            ErrorRange = null;
        }
    }

    public class LightPara
    {
        public string text;
        public int start;
        public int end;
        public List<ErrorViewModel> listOfErrors = new List<ErrorViewModel>();

        public LightPara(string textInp, int startInp, int endInp, List<ErrorViewModel> listInp)
        {
            text = textInp;
            start = startInp;
            end = endInp;
            // The argument replaces the field's initial empty list, so passing null leaves
            // listOfErrors null.
            listOfErrors = listInp;
        }
    }
}
