SELECT * FROM {0}Component WHERE SeriesID = @seriesID
