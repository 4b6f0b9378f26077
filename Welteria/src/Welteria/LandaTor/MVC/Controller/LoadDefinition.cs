/*
 * A LoadCandidate subclass whose path-only constructors pass straight through to the base.
 */
using System;
using System.Windows.Forms;

using EvmeMex;
using Welteria.CCTVModel;
using Welteria.FileOpenWizard;
using Welteria.LandaTor.Vision;

namespace Welteria.LandaTor.MVC.Controller
{
    public class LoadDefinition : LoadCandidate
    {
        private LoadDefinition() :
            base(null)
        {
        }

        public LoadDefinition(string path) :
            base(path)
        {
        }

        /// <summary>
        /// The base constructor runs first and adds the decoder with rule 0 and confidence 100. The
        /// checks below then reject a null path or decoder.
        /// </summary>
        public LoadDefinition(string path, DecoderInfo decoderInfo) :
            base(path, decoderInfo)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (decoderInfo == null)
            {
                throw new ArgumentNullException("decoderInfo");
            }
        }
    }
}
