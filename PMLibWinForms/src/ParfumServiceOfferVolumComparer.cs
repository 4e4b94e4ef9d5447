/*
 * Orders offer rows by the volume in their parfum-service identification. A row with no
 * identification counts as volume 0, so it sorts before any positive volume.
 */
using System.Collections.Generic;
using RaltaTec;

namespace PMLibWinForms
{
    /// <summary>
    /// Сравнение предложений по объему, заданному в их идентификации парфюмерного сервиса
    /// </summary>
    public class ParfumServiceOfferVolumComparer : IComparer<IOfferRow>
    {
        private readonly ParfumService _service;

        public ParfumServiceOfferVolumComparer(ParfumService service)
        {
            _service = service;
        }

        public int Compare(IOfferRow x, IOfferRow y)
        {
            decimal vx = _service.FindOfferIdent(x)?.Volume ?? 0;
            decimal vy = _service.FindOfferIdent(y)?.Volume ?? 0;
            return vx.CompareTo(vy);
        }
    }
}
