SELECT CONCAT('/Series/{0}/', ID) AS Path, CONCAT('/Manufacturer/{0}/', ManufacturerID) AS Manufacturer, CONCAT('/Component/{0}?seriesID=', ID) AS Components,
	Name, Description, URL
FROM {1}Series
WHERE ID = @seriesID
