/*
 * Holds one province's ID, its name and a list of its city names; AddCityOfProvince appends names
 * to that list.
 */
using System.Collections;

namespace asunshine_vs2008
{
    class BaseCityCls
    {
        int id;
        string provinceName;
        ArrayList cityOfProvince;

        public BaseCityCls()
        {
            // The list is created up front so AddCityOfProvince works before any list is assigned.
            cityOfProvince = new ArrayList();
        }

        public string ProvinceName { get => provinceName;  set => provinceName = value; }
        public ArrayList CityOfProvince { get => cityOfProvince; set => cityOfProvince = value; }
        public int ID { get => id; set => id = value; }

        public void AddCityOfProvince(string cityName) {
            cityOfProvince.Add(cityName);
        }
    }
}
