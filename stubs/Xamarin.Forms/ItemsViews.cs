// Stand-in for Xamarin.Forms (not the real library): placeholder, filled in stage 2.
