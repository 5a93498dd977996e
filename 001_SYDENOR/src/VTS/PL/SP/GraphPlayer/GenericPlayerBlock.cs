/*
 * Gives player blocks a typed Model: the untyped Block is cast to B on first use and cached, and a
 * block of another type yields null.
 */
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public abstract class GenericPlayerBlock<B> : PlayerBlock where B : Block
    {
        #region Members

        private B _model;
        public B Model
        {
            get
            {
                if (_model == null)
                {
                    _model = Block as B;
                }

                return _model;
            }
        }
        #endregion
    }
}
